/*
 * Listens on a loopback port and serves one client on a background task, writing back reply(chunk)
 * for each chunk read until the client closes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Configurator.Tests.Support
{
    /// <summary>A TCP peer for link tests: answers each chunk it receives with reply(chunk).</summary>
    public sealed class TcpPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public TcpPeer(Func<byte[], byte[]> reply)
        {
            _listener.Start();
            Task.Run(async () =>
            {
                // Only one connection is accepted; later clients are never served.
                using var client = await _listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var buffer = new byte[4096];
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    // Chunks follow TCP read boundaries, so one message may reach reply split or
                    // merged.
                    byte[] answer = reply(buffer.AsSpan(0, read).ToArray());
                    await stream.WriteAsync(answer, 0, answer.Length);
                }
            });
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose() => _listener.Stop();
    }
}
