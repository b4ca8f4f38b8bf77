using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Responses;

namespace UI.Core.Communication
{
    // Answer to ":cfg_info:?\r": "<CFG_INFO>:<imei>,<fm type>,<hw version>,<firmware version>\r".
    public sealed class DeviceInfo
    {
        public DeviceInfo(string portName, string imei, string fmType, string hwVersion, string firmwareVersion)
        {
            PortName = portName;
            Imei = imei;
            FmType = fmType;
            HwVersion = hwVersion;
            FirmwareVersion = firmwareVersion;
        }

        public string PortName { get; }

        public string Imei { get; }

        public string FmType { get; }

        public string HwVersion { get; }

        public string FirmwareVersion { get; }

        /// <summary>
        /// Extra fields past the fourth are ignored. A missing CFG_INFO payload or fewer than four
        /// fields gives an empty Maybe, not an error; for example "a,b,c" has three fields and is
        /// rejected.
        /// </summary>
        public static Maybe<DeviceInfo> Parse(Response response, string portName)
        {
            var fields = TextResponse.Payload(response, "CFG_INFO")?.Split(',');
            return fields == null || fields.Length < 4 ? default(Maybe<DeviceInfo>) : new DeviceInfo(portName, fields[0], fields[1], fields[2], fields[3]);
        }

        public override string ToString() => $"{FmType} IMEI {Imei}, HW {HwVersion}, FW {FirmwareVersion} on {PortName}";
    }
}
