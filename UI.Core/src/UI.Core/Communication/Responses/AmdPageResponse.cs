using System;
using System.Collections.Generic;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    // Answer to an Amd page request: the 12-byte advanced header (big-endian payload length at 10), the payload, a 2-byte CRC.
    // Payload: <group id> <page index>, then records <parameter id: 2 bytes big-endian> <value length: 1 byte> <value: ASCII>.
    public static class AmdPageResponse
    {
        // parameterId < 0: every parameter of the page; otherwise only that one.
        public static IEnumerable<ResponseValue> GetResponseValues(int parameterId, byte groupId, byte[] data, int offset)
        {
            // Fewer than 14 bytes from offset cannot hold header and CRC, so nothing is yielded.
            if (data == null || data.Length < offset + 14)
                yield break;
            var position = offset + 12;
            // End is clipped to the array, so an overstated length only reads what is there.
            var end = Math.Min(position + (data[offset + 10] << 8 | data[offset + 11]), data.Length);
            // A page for another group yields nothing.
            if (data[position] != groupId)
                yield break;
            // Skips the group id and page index.
            for (position += 2; position + 3 <= end;)
            {
                var key = data[position] << 8 | data[position + 1];
                var length = data[position + 2];
                position += 3;
                // A record running past the end stops the whole page, not just that record.
                if (position + length > end)
                    yield break;
                if (parameterId < 0 || parameterId == key)
                    yield return new ResponseValue(key, Encoding.ASCII.GetString(data, position, length));
                position += length;
            }
        }
    }
}
