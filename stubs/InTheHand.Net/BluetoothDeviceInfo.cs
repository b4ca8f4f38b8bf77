// Stand-in for 32feet.NET's InTheHand.Net.Sockets.BluetoothDeviceInfo (not served here).
namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress deviceAddress)
        {
            DeviceAddress = deviceAddress;
        }

        public BluetoothAddress DeviceAddress { get; }
    }
}
