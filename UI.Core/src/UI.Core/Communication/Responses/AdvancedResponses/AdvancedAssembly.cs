using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // Field ids of the status payloads (AdvancedResponseValue); numbers are unsigned big-endian, texts ASCII.
    public static class AdvancedAssembly
    {
        /// <summary>
        /// Folds bytes big-endian into a ulong, so [0x01, 0x02] gives "258". With more than eight
        /// bytes the high ones shift out, and an empty array gives "0".
        /// </summary>
        private static readonly Func<byte[], string> Number = bytes => bytes.Aggregate(0UL, (n, b) => n << 8 | b).ToString();
        /// <summary>
        /// Non-ASCII bytes decode as '?'.
        /// </summary>
        private static readonly Func<byte[], string> Text = bytes => Encoding.ASCII.GetString(bytes);

        // GetStatusData, RequestIoInfo, RequestObdInfo: 1 GSM level, 2 operator, 3 GNSS state, 4 satellites, 5 external mV, 6 battery mV, 7 sent bytes,
        // 8 received bytes, 9 sent SMS, 10 received SMS, 11 uptime s, 12 SD card state, 13 firmware version, 20 DIN mask, 21 DOUT mask, 22 AIN1 mV,
        // 30 OBD state, 31 speed km/h, 32 RPM, 33 VIN.
        public static class StatusResponse
        {
            /// <summary>
            /// Field ids missing from this map have no decoder here.
            /// </summary>
            public static readonly IReadOnlyDictionary<int, Func<byte[], string>> Values = new Dictionary<int, Func<byte[], string>>
            {
                { 1, Number }, { 2, Text }, { 3, Number }, { 4, Number }, { 5, Number }, { 6, Number }, { 7, Number }, { 8, Number },
                { 9, Number }, { 10, Number }, { 11, Number }, { 12, Number }, { 13, Text }, { 20, Number }, { 21, Number }, { 22, Number },
                { 30, Number }, { 31, Number }, { 32, Number }, { 33, Text }
            };
        }

        // RequestLvcanInfo: 1 adapter connected, 2 program number, 3 speed km/h, 4 fuel level, 5 RPM, 6 mileage m, 7 adapter firmware.
        public static class CanAdapterStatus
        {
            public static readonly IReadOnlyDictionary<int, Func<byte[], string>> Values = new Dictionary<int, Func<byte[], string>>
            {
                { 1, Number }, { 2, Number }, { 3, Number }, { 4, Number }, { 5, Number }, { 6, Number }, { 7, Text }
            };
        }
    }
}
