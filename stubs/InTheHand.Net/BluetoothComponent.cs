// Stand-in for 32feet.NET's InTheHand.Net.Bluetooth.BluetoothComponent (not served here): the inquiry finds the
// device named by BLUETOOTH_STANDIN while its endpoint accepts a connection, and nothing otherwise.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading.Tasks;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    public sealed class BluetoothComponent : IDisposable
    {
        private bool _disposed;

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesProgress;

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

        /// <summary>
        /// This stub ignores maxDevices and the four filter flags, and its Dispose only sets a
        /// flag; 32feet.NET's component uses those arguments to limit and filter the inquiry.
        /// </summary>
        public void DiscoverDevicesAsync(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly, object state)
        {
            Task.Run(() =>
            {
                var found = new List<BluetoothDeviceInfo>();

                if (StandInRadio.TryGetDevice(out BluetoothAddress address, out _, out _))
                {
                    try
                    {
                        StandInRadio.Connect(address).Dispose();
                        found.Add(new BluetoothDeviceInfo(address));
                    }
                    catch (SocketException)
                    {
                    }
                }

                DiscoverDevicesProgress?.Invoke(this, new DiscoverDevicesEventArgs(found.ToArray(), _disposed, state));
                DiscoverDevicesComplete?.Invoke(this, new DiscoverDevicesEventArgs(found.ToArray(), _disposed, state));
            });
        }

        public void Dispose() => _disposed = true;
    }

    public sealed class DiscoverDevicesEventArgs : AsyncCompletedEventArgs
    {
        public DiscoverDevicesEventArgs(BluetoothDeviceInfo[] devices, bool cancelled, object userState)
            : base(null, cancelled, userState)
        {
            Devices = devices;
        }

        public BluetoothDeviceInfo[] Devices { get; }
    }
}
