using System;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Net.Sockets;
using Jalterex.Functional;
using log4net;

namespace SerialPortWrapper
{
    /// <summary>
    /// Writes to the client's stream. Failures are returned as a result value, not thrown.
    /// </summary>
    sealed class BlueToothWriter
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(BlueToothWriter).FullName);

        public async Task<Result> WriteAsync(BluetoothClient client, ICommand command, CancellationToken cancellationToken)
        {
            Log.DebugFormat("Writing command {0} ({1})", command.GetType().Name, BitConverter.ToString(command.Bytes));
            try
            {
                var stream = client.GetStream();
                // Discards whatever the device sent before this command, so the next read starts
                // with its reply.
                var stale = new byte[256];
                while (client.Client.Available > 0)
                    stream.Read(stale, 0, Math.Min(stale.Length, client.Client.Available));

                await stream.WriteAsync(command.Bytes, 0, command.Bytes.Length, cancellationToken).ConfigureAwait(false);
                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message, Log);
            }
        }

        /// <summary>
        /// Any exception returns false without logging.
        /// </summary>
        public async Task<bool> WriteAsync(BluetoothClient client, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            try
            {
                await client.GetStream().WriteAsyncWithCancellation(array, offset, count, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
