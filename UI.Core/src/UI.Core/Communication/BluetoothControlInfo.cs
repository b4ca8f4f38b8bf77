using System.Collections.Generic;
using System.Linq;
using Jalterex.Functional;

namespace UI.Core.Communication
{
    // Answer to a Bluetooth control command: one ASCII line "<status>[;<address>,<name>]...\r" (status e.g. OK, IDLE, SCANNING, PAIRED); a status starting with ERROR is a failure.
    public sealed class BluetoothControlInfo
    {
        private BluetoothControlInfo(string status, List<string> devices)
        {
            Status = status;
            Devices = devices;
        }

        public string Status { get; }

        public List<string> Devices { get; }

        public static Result<BluetoothControlInfo> Parse(string text)
        {
            var fields = (text ?? "").Trim('\r', '\n', '\0', ' ').Split(';');
            if (fields[0].Length == 0 || fields[0].StartsWith("ERROR"))
                return Result.Fail<BluetoothControlInfo>(fields[0].Length == 0 ? "Empty bluetooth control answer" : string.Join(";", fields));

            return Result.Ok(new BluetoothControlInfo(fields[0], fields.Skip(1).ToList()));
        }

        public override string ToString() => string.Join("; ", new[] { Status }.Concat(Devices));
    }
}
