// Stand-in for the device (a vehicle tracker), which can't be had here: a TCP listener that plays one device.
// Incoming bytes go to the boot-mode packet handler while the link is in boot mode, to a binary handler when they
// start with a known 4-byte protocol id (12-byte header, big-endian length at offset 10, then length + 2 bytes),
// and otherwise, line by line up to '\r', to the text handler with the longest matching prefix.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DeviceSimulator
{
    public sealed partial class Simulator : IDisposable
    {
        private readonly Dictionary<string, Func<Connection, string, byte[]>> _textHandlers = new();
        private readonly Dictionary<uint, Func<Connection, byte[], byte[]>> _binaryHandlers = new();
        private readonly List<Connection> _connections = new();
        private TcpListener _listener;
        private bool _disposed;

        public Simulator(int port = 7001, DeviceState state = null)
        {
            Port = port;
            State = state ?? new DeviceState();
            AddFirmwareHandlers();
            AddAdvancedHandlers();
            AddStatusHandlers();
            AddBluetoothHandlers();
            AddFileHandlers();
            AddCaptureHandlers();
            AddTextHandlers();
            AddConfigurationHandlers();
            AddSecurityHandlers();
        }

        public DeviceState State { get; }

        public int Port { get; private set; }

        public int RestartMilliseconds { get; set; } = 1000;

        public string Setting => $"BLUETOOTH_STANDIN={State.BluetoothAddress}@{IPAddress.Loopback}:{Port}";

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync(_listener);
        }

        public async Task RestartAsync()
        {
            Stop();
            await Task.Delay(RestartMilliseconds).ConfigureAwait(false);
            if (!_disposed)
                Start();
        }

        public void Dispose()
        {
            _disposed = true;
            Stop();
        }

        private void Stop()
        {
            _listener?.Stop();
            lock (_connections)
            {
                _connections.ForEach(x => x.Client.Dispose());
                _connections.Clear();
            }
        }

        private async Task AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                _ = ServeAsync(new Connection(client));
            }
        }

        private async Task ServeAsync(Connection connection)
        {
            lock (_connections)
                _connections.Add(connection);

            var buffer = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                var stream = connection.Client.GetStream();
                int count;
                while (!connection.Restart && (count = await stream.ReadAsync(chunk).ConfigureAwait(false)) > 0)
                {
                    buffer.AddRange(new ArraySegment<byte>(chunk, 0, count));
                    while (buffer.Count > 0 && !connection.Restart && Dispatch(connection, buffer, out var reply) is var used && used > 0)
                    {
                        buffer.RemoveRange(0, used);
                        if (reply != null)
                            await stream.WriteAsync(reply).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_connections)
                    _connections.Remove(connection);
                connection.Client.Dispose();
                State.Unlocked = false;
            }

            if (connection.Restart)
                await RestartAsync().ConfigureAwait(false);
        }

        // Returns how many bytes of the buffer the request took (0: it is not complete yet).
        private int Dispatch(Connection connection, List<byte> buffer, out byte[] reply)
        {
            reply = null;
            if (connection.Boot != null)
                return ReceivePacket(connection, buffer, out reply);

            if (buffer.Count >= 4 && _binaryHandlers.TryGetValue((uint)(buffer[0] << 24 | buffer[1] << 16 | buffer[2] << 8 | buffer[3]), out var binary))
            {
                var length = buffer.Count < 12 ? int.MaxValue : 14 + (buffer[10] << 8 | buffer[11]);
                if (buffer.Count < length)
                    return 0;

                reply = binary(connection, buffer.GetRange(0, length).ToArray());
                return length;
            }

            var end = buffer.IndexOf((byte)'\r');
            if (end < 0)
                return 0;

            var line = Encoding.ASCII.GetString(buffer.GetRange(0, end).ToArray()).TrimStart('\n');
            var prefix = string.Empty;
            foreach (var key in _textHandlers.Keys)
            {
                if (line.StartsWith(key, StringComparison.Ordinal) && key.Length > prefix.Length)
                    prefix = key;
            }

            reply = prefix.Length > 0 ? _textHandlers[prefix](connection, line) : null;
            return end + 1;
        }

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);
    }
}
