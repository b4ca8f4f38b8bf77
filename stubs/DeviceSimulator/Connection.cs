// Stand-in for the device (a vehicle tracker): one open link to it and what the device keeps for that link.
using System.Net.Sockets;

namespace DeviceSimulator
{
    public sealed class Connection
    {
        public Connection(TcpClient client) => Client = client;

        public TcpClient Client { get; }

        // Set by a handler: after its reply the device restarts (drops every link for a moment).
        public bool Restart { get; set; }

        // Set while the device is in boot mode on this link: incoming bytes are firmware packets.
        public FirmwareReceiver Boot { get; set; }
    }
}
