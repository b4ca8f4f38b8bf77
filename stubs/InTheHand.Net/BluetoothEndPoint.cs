// Stand-in for 32feet.NET's InTheHand.Net.BluetoothEndPoint (not served here).
using System;

namespace InTheHand.Net
{
    public sealed class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
            Service = service;
        }

        public BluetoothAddress Address { get; }

        public Guid Service { get; }
    }
}
