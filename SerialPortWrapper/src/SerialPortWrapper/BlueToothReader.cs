using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Net.Sockets;
using Jalterex.Functional;
using log4net;

namespace SerialPortWrapper
{
    /// <summary>
    /// Reads from the client's stream. Every failure is logged and returned as -1 or an empty
    /// Maybe, never thrown.
    /// </summary>
    sealed class BlueToothReader
    {
        const int SilenceMilliseconds = 200;
        static readonly ILog Log = LogManager.GetLogger(typeof(BlueToothReader).FullName);

        /// <summary>
        /// Any exception, including cancellation, becomes -1. A return of 0 still means the stream
        /// has ended.
        /// </summary>
        public async Task<int> ReadAsync(BluetoothClient client, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            try
            {
                return await client.GetStream().ReadAsync(array, offset, count, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to read: {0}", e.Message);
                return -1;
            }
        }

        /// <summary>Reads up to the expected end, or without one until the device stays silent for 200 ms (1 s before its first byte).</summary>
        public async Task<Maybe<Response>> ReadAsync(BluetoothClient client, CancellationToken cancellationToken, byte[] expectedEnd)
        {
            // A null or empty end marker switches to silence mode.
            bool untilSilence = expectedEnd == null || expectedEnd.Length == 0;
            var received = new MemoryStream();
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int read;
                    // A new linked source on each pass restarts the silence timer for every read,
                    // and disposing it releases the link to the caller's token.
                    using (var silence = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        if (untilSilence)
                            silence.CancelAfter(received.Length == 0 ? 5 * SilenceMilliseconds : SilenceMilliseconds);
                        try
                        {
                            read = await client.GetStream().ReadAsync(buffer, 0, buffer.Length, silence.Token).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }

                    // If the stream ends before the marker or the silence, everything received so
                    // far is discarded.
                    if (read <= 0)
                        return (Response)null;

                    received.Write(buffer, 0, read);
                    // The whole buffer is copied each time, so a marker split across two chunks
                    // still matches. For example, 10 bytes with a 2-byte marker are compared at
                    // index 8.
                    byte[] data = received.ToArray();
                    if (!untilSilence && Helpers.CompareSequence(data, expectedEnd, Math.Max(0, data.Length - expectedEnd.Length)))
                        break;
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to read: {0}", e.Message);
                return (Response)null;
            }

            // If silence expires before any byte arrives, this returns a zero-length Response
            // rather than an empty Maybe.
            return new Response(received.ToArray());
        }

        /// <summary>
        /// The header is 12 bytes: protocolId at 0, commandId at 4, and a big-endian payload length
        /// at 10.
        /// </summary>
        public async Task<Maybe<Response>> ReadAsync(BluetoothClient client, byte[] protocolId, byte[] commandId, CancellationToken cancellationToken)
        {
            try
            {
                var header = new byte[12];
                await FillAsync(client, header, cancellationToken).ConfigureAwait(false);
                if (!Helpers.CompareSequence(header, protocolId, 0) || !Helpers.CompareSequence(header, commandId, 4))
                {
                    Log.ErrorFormat("Invalid response header {0}", BitConverter.ToString(header));
                    return (Response)null;
                }

                // The total is header + length + 2 trailing bytes. For example, a length of 0x0010
                // gives 12 + 16 + 2 = 30 bytes.
                var response = new byte[header.Length + EndianBitConverter.ToUInt16(header, 10) + 2];
                Buffer.BlockCopy(header, 0, response, 0, header.Length);
                await FillAsync(client, new ArraySegment<byte>(response, header.Length, response.Length - header.Length), cancellationToken).ConfigureAwait(false);
                return new Response(response);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to read: {0}", e.Message);
                return (Response)null;
            }
        }

        /// <summary>
        /// Loops because a single read may return fewer bytes than asked. A zero read throws, and
        /// the caller turns that into an empty Maybe.
        /// </summary>
        static async Task FillAsync(BluetoothClient client, ArraySegment<byte> segment, CancellationToken cancellationToken)
        {
            for (int read = 0; read < segment.Count;)
            {
                int count = await client.GetStream().ReadAsync(segment.Array, segment.Offset + read, segment.Count - read, cancellationToken).ConfigureAwait(false);
                if (count <= 0)
                    throw new IOException("Connection closed");
                read += count;
            }
        }
    }
}
