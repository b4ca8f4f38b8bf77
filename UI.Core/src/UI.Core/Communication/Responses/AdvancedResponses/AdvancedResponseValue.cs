/*
 * Splits a status payload into id and value records and renders each one through the field table
 * the caller passes in.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // Status payload: records [field id 2: BE][value length 1][value]; the definition (AdvancedAssembly) renders known fields, others become hex.
    public sealed class AdvancedResponseValue
    {
        private readonly byte[] _payload;

        public AdvancedResponseValue(byte[] payload) => _payload = payload;

        /// <summary>
        /// Lazy iterator: nothing is parsed until enumeration, and each enumeration parses the
        /// payload again.
        /// </summary>
        public IEnumerable<ResponseValue> Decode(IReadOnlyDictionary<int, Func<byte[], string>> fields)
        {
            // A record needs its 3 header bytes, so 1 or 2 leftover bytes at the end are dropped.
            for (int offset = 0; offset + 3 <= _payload.Length;)
            {
                int id = EndianBitConverter.ToUInt16(_payload, offset);
                // The length byte is clipped to what remains, so a truncated last record yields a
                // shorter value instead of an exception.
                var value = new byte[Math.Min(_payload[offset + 2], _payload.Length - offset - 3)];
                Array.Copy(_payload, offset + 3, value, 0, value.Length);
                offset += 3 + value.Length;
                // Bytes 00 05 02 12 34 give id 5 and value 12 34. With
                // AdvancedAssembly.StatusResponse.Values this renders as "4660"; with a table
                // lacking id 5 it becomes "0x1234".
                yield return new ResponseValue(id, fields.TryGetValue(id, out var render) ? render(value) : "0x" + BitConverter.ToString(value).Replace("-", ""));
            }
        }
    }
}
