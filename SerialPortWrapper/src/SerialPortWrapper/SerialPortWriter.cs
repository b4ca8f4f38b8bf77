/*
 * Sends data over a serial port's base stream. The command overload discards both driver buffers,
 * flushes, writes the command bytes and flushes again. It returns Result.Fail with the exception
 * message on failure. The raw overload writes one slice and returns false for a missing or closed
 * port or any exception.
 */
namespace SerialPortWrapper
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalterex.Functional;
    using log4net;

    internal sealed class SerialPortWriter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SerialPortWriter).FullName);

        public async Task<Result> WriteAsync(SerialPort port, ICommand command, CancellationToken cancellationToken)
        {
            // Logs the command bytes both as ASCII text and as hex before anything is sent.
            Log.DebugFormat("({0}) Writing command {1} {2} ({3})", port.PortName, command.GetType().Name, System.Text.Encoding.ASCII.GetString(command.Bytes), BitConverter.ToString(command.Bytes));

            try
            {
                port.DiscardOutBuffer();
                // Dropping pending input keeps stale bytes from an earlier exchange from being
                // read as this command's reply.
                port.DiscardInBuffer();
                byte[] bytesToWrite = command.Bytes;
                Stream stream = port.BaseStream;
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
                await stream.WriteAsync(bytesToWrite, 0, bytesToWrite.Length, cancellationToken).ConfigureAwait(false);
                // The second flush pushes the written bytes out before the caller starts reading
                // the reply.
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        public async Task<bool> WriteAsync(SerialPort port, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            if (port == null || !port.IsOpen)
            {
                return false;
            }

            try
            {
                await port.BaseStream.WriteAsyncWithCancellation(array, offset, count, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch
            {
                // Any exception is swallowed here, and the caller only sees false.
                return false;
            }
        }
    }
}
