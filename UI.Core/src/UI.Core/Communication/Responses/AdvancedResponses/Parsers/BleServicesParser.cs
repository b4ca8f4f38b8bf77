/*
 * Turns a BLE services answer into one key/value pair per entry, walking the payload entry by
 * entry. An empty payload gives an empty list.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // BLE services answer: entries [handle 2: BE][properties 1: 0 = service, else characteristic properties][UUID length 1][UUID, BE]; key = handle, value "<UUID hex>:<properties hex>".
    public sealed class BleServicesParser
    {
        private readonly AdvancedResponse _response;

        public BleServicesParser(AdvancedResponse response) => _response = response;

        public List<ResponseValue> GetValue()
        {
            var payload = _response.PayloadBytes;
            var values = new List<ResponseValue>();
            // Each entry takes 4 + UUID length bytes, so a 16-byte UUID puts the next entry at
            // offset 20. The loop stops at the first header or UUID that would run past the
            // payload, so trailing bytes are dropped.
            for (int offset = 0; offset + 4 <= payload.Length && offset + 4 + payload[offset + 3] <= payload.Length; offset += 4 + payload[offset + 3])
                values.Add(new ResponseValue(EndianBitConverter.ToUInt16(payload, offset),
                    $"{BitConverter.ToString(payload, offset + 4, payload[offset + 3]).Replace("-", "")}:{payload[offset + 2]:X2}"));
            return values;
        }
    }
}
