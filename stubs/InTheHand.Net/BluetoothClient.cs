// Stand-in for 32feet.NET's InTheHand.Net.Sockets.BluetoothClient (not served here):
// the RFCOMM connection is a TCP connection to the device stand-in (see StandInRadio).
using System;
using System.Net.Sockets;

namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothClient : IDisposable
    {
        private NetworkStream _stream;

        public Socket Client { get; private set; }

        public BluetoothEndPoint RemoteEndPoint { get; private set; }

        // A radio link ends when the device goes away (reboot, power off): a connection its peer closed is not connected.
        public bool Connected => Client is { Connected: true } && !(Client.Poll(0, SelectMode.SelectRead) && Client.Available == 0);

        public void Connect(BluetoothEndPoint remoteEndPoint)
        {
            Client = StandInRadio.Connect(remoteEndPoint.Address);
            RemoteEndPoint = remoteEndPoint;
        }

        public NetworkStream GetStream()
        {
            if (!Connected)
            {
                throw new InvalidOperationException("Not connected");
            }

            return _stream ??= new NetworkStream(Client, false);
        }

        public void Close() => Dispose();

        public void Dispose()
        {
            _stream?.Dispose();
            Client?.Dispose();
        }
    }
}
