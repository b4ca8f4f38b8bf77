/*
 * Builds one ResponseValue per discovered device from a BleDiscover payload, keyed by the device's
 * position in the list.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper;
using System.Text;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // BleDiscover answer: [count 1] then per device [address 6][RSSI 1: signed][name length 1][name ASCII]; value "AA:BB:CC:DD:EE:FF,<rssi>,<name>", key = index.
    public static class BleDiscoverResponse
    {
        public static List<ResponseValue> GetValues(AdvancedResponse response)
        {
            var payload = response.PayloadBytes;
            var values = new List<ResponseValue>();
            // Stops at the announced count or when fewer than 8 bytes remain. A short payload
            // therefore gives fewer entries than the count, and an empty payload gives none.
            for (int offset = 1; values.Count < (payload.Length > 0 ? payload[0] : 0) && offset + 8 <= payload.Length;)
            {
                // Name length is clipped to the bytes left after the 8-byte device header.
                int nameLength = Math.Min(payload[offset + 7], payload.Length - offset - 8);
                // The RSSI byte is read as signed, so 0xC4 becomes -60; the address keeps payload
                // byte order.
                values.Add(new ResponseValue(values.Count, $"{BitConverter.ToString(payload, offset, 6).Replace('-', ':')},{(sbyte)payload[offset + 6]},{Encoding.ASCII.GetString(payload, offset + 8, nameLength)}"));
                offset += 8 + nameLength;
            }

            return values;
        }
    }
}
