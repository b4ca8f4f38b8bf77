// Stand-in for 32feet.NET's InTheHand.Net.BluetoothEndPoint (not served here).
using System;

namespace InTheHand.Net
{
    public sealed class BluetoothEndPoint
    {
        // The service is always the serial port profile here: the stand-in has one connection per device.
        public BluetoothEndPoint(BluetoothAddress address, Guid service) => Address = address;

        public BluetoothAddress Address { get; }
    }
}
