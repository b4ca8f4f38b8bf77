// Stand-in for the device (a vehicle tracker): what the device knows about itself; every answer is computed from it.
using Jalterex.FirmwareUpdater;

namespace DeviceSimulator
{
    public sealed class DeviceState
    {
        public string BluetoothAddress { get; set; } = "00:11:22:33:44:55";

        public DeviceType Type { get; set; } = DeviceType.FMB;

        public string Imei { get; set; } = "352093081234567";

        public string FirmwareVersion { get; set; } = "03.27.07";

        public int DeviceId { get; set; } = 3;

        public int SpecId { get; set; } = 1;
    }
}
