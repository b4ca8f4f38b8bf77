/*
 * Reads device responses from a serial port's base stream in three ways. The first mode appends
 * into one shared 1 MiB instance buffer until an expected terminator shows up at the tail, or
 * until a 200 ms race is lost when no terminator is given. The second reads a fixed 12-byte
 * header, checks its protocol and request ids, then reads a body whose size comes from the header.
 * The third is a raw pass-through read. The first overload reuses the instance buffer from index 0
 * on every call, so calls on one instance must not overlap.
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

    internal sealed class SerialPortReader
    {
        private static readonly ILog Log = LogManager.GetLogger("SerialPortDefaultReader");
        /// <summary>
        /// Holds the bytes received so far by the terminator-based read. The valid data is copied
        /// out before returning, so the buffer can be reused on the next call.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[1048576];

        public async Task<Maybe<Response>> ReadAsync(SerialPort serialPort, CancellationToken cancellationToken, byte[] expectedEnd)
        {
            // Number of valid bytes at the start of _readBuffer; each read appends at this offset.
            int count = 0;
            Stream serialStream = serialPort.BaseStream;
            string portName = serialPort.PortName;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Each iteration races a fresh read against a 200 delay, which is also bound
                    // to the caller's token.
                    var timeoutTask = TaskEx.Delay(200, cancellationToken);
                    // A linked source lets the timeout path cancel just this pending read without
                    // cancelling the caller's token.
                    using var readCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    var readTask = serialStream.ReadAsync(_readBuffer, count, _readBuffer.Length - count, readCancellation.Token);
                    // Awaits whichever task finished first; awaiting the winner rethrows its fault
                    // or cancellation into the catch below.
                    await (await TaskEx.WhenAny(readTask, timeoutTask).ConfigureAwait(false)).ConfigureAwait(false);
                    // With no terminator, a finished timer is treated as the end of the data. With
                    // a terminator, the timer is ignored and the same read is awaited below.
                    if (timeoutTask.IsCompleted && (expectedEnd == null || expectedEnd.Length == 0))
                    {
                        readCancellation.Cancel();
                        // Maps a cancelled or faulted read to 0 bytes, so bytes that did arrive
                        // are kept without throwing.
                        count += await readTask.ContinueWith(x => x.IsCompletedSuccessfully ? x.Result : 0).ConfigureAwait(false);
                        Log.DebugFormat("End of data not expected. Reading completed. Got {0} bytes.", count);
                        break;
                    }
                    
                    count += await readTask.ConfigureAwait(false);
                }
                
                catch (Exception ex)
                {
                    // Any failure, including the caller's token cancelling the read or the delay,
                    // ends the call with a null Response.
                    Log.ErrorFormat("({0}) Error while reading: {1}", portName, ex);
                    return (Response)null;
                }

                // Compares the last expectedEnd.Length received bytes with the terminator; e.g.
                // terminator {0x0D,0x0A} and count 10 checks bytes 8 and 9.
                if (expectedEnd != null && expectedEnd.Length > 0 && count >= expectedEnd.Length)
                {
                    bool match = true;
                    int incomingBuffRemainingStart = count - expectedEnd.Length;
                    for (int j = 0; j < expectedEnd.Length; j++)
                    {
                        if (expectedEnd[j] != _readBuffer[incomingBuffRemainingStart + j])
                        {
                            match = false;
                        }
                    }

                    if (match)
                    {
                        break;
                    }
                }
            }

            // Reached both after a break and when the token stops the loop. If the token is
            // cancelled by now, even a completed read is discarded.
            if (cancellationToken.IsCancellationRequested)
            {
                Log.ErrorFormat("({0}) Failed to read. Reason : Timeout", portName);
                return (Response)null;
            }

            // Copies only the count valid bytes, leaving the shared buffer free for reuse.
            var data = new byte[count];
            Buffer.BlockCopy(_readBuffer, 0, data, 0, count);
            Log.DebugFormat("Port {0} - received {1} bytes", portName, count);
            Log.Debug(System.Text.Encoding.ASCII.GetString(data));
            return new Response(data);
        }

        /// <summary>
        /// Reads the advanced async.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A Task that returns an int.</returns>
        private async Task<int> ReadAdvancedAsync(Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Keeps reading until count bytes have arrived or the token is cancelled. On
            // cancellation it returns a short total, which callers detect through the token rather
            // than the return value.
            var read = 0;
            while (!cancellationToken.IsCancellationRequested && read < count)
            {
                read += await stream.ReadAsyncWithCancellation(buffer, offset + read, count - read, cancellationToken).ConfigureAwait(false);
            }

            return read;
        }

        /// <summary>
        /// Reads the async.
        /// </summary>
        /// <param name="serialPort">The serial port.</param>
        /// <param name="protocolId">The protocol id.</param>
        /// <param name="requestId">The request id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A Task that returns a Maybe of Response.</returns>
        public async Task<Maybe<Response>> ReadAsync(SerialPort serialPort, byte[] protocolId, byte[] requestId, CancellationToken cancellationToken)
        {
            try
            {
                // Header layout used below: bytes 0-3 protocol id, 4-7 request id, 10-11 body
                // length; bytes 8-9 are not inspected.
                var protocolHeader = new byte[12];
                await ReadAdvancedAsync(serialPort.BaseStream, protocolHeader, 0, protocolHeader.Length, cancellationToken).ConfigureAwait(false);
                if (!ValidateProtocolHeader(serialPort, protocolId, requestId, cancellationToken, protocolHeader))
                {
                    return (Response)null;
                }

                var responseData = new byte[2];
                Buffer.BlockCopy(protocolHeader, 10, responseData, 0, responseData.Length);
                // The two length bytes are decoded through EndianBitConverter, so their byte order
                // is whatever that converter uses.
                var responseLength = EndianBitConverter.ToUInt16(responseData, 0);
                // The body is the stated length plus 2 more bytes; e.g. length 6 reads 8 bytes,
                // giving a 20-byte response with the header.
                var responseBody = new byte[responseLength + 2];

                await ReadAdvancedAsync(serialPort.BaseStream, responseBody, 0, responseBody.Length, cancellationToken).ConfigureAwait(false);

                // ReadAdvancedAsync stops early on cancellation, so a partially filled body is
                // discarded here.
                if (cancellationToken.IsCancellationRequested)
                {
                    Log.ErrorFormat("Failed to read from : {0}. Reason : Timeout", serialPort.PortName);
                    return (Response)null;
                }

                // The returned response is the header followed by the body, in the order they were
                // received.
                var response = new byte[protocolHeader.Length + responseBody.Length];
                Buffer.BlockCopy(protocolHeader, 0, response, 0, protocolHeader.Length);
                Buffer.BlockCopy(responseBody, 0, response, protocolHeader.Length, responseBody.Length);
                Log.Debug(BitConverter.ToString(response));
                return new Response(response);

            }
            catch (TimeoutException)
            {
                // Timeouts are logged without the exception text; every failure falls through to
                // the null return below.
                Log.ErrorFormat("Failed to read from : {0}. Reason : Timeout", serialPort.PortName);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to read from : {0}. Reason : {1}", serialPort.PortName, e.Message);
            }

            return (Response)null;
        }

        /// <summary>
        /// Validates the protocol header.
        /// </summary>
        /// <param name="serialPort">The serial port.</param>
        /// <param name="protocolId">The protocol id.</param>
        /// <param name="requestId">The request id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="protocolHeader">The protocol header.</param>
        /// <returns>True if the header is valid; otherwise, false.</returns>
        private static bool ValidateProtocolHeader(SerialPort serialPort, byte[] protocolId, byte[] requestId, CancellationToken cancellationToken, byte[] protocolHeader)
        {
            // Checked first because a header read that stopped on cancellation may be only partly
            // filled.
            if (cancellationToken.IsCancellationRequested)
            {
                Log.ErrorFormat("Failed to read from : {0}. Reason : Timeout", serialPort.PortName);
                return false;
            }

            // The protocol id is compared starting at offset 0 of the header.
            if (!Helpers.CompareSequence(protocolHeader, protocolId, 0))
            {
                var receivedProtocolId = new byte[4];
                Buffer.BlockCopy(protocolHeader, 0, receivedProtocolId, 0, 4);
                Log.ErrorFormat(
                    "Invalid response from device. Protocol header contains invalid protocol Id. Protocol header: {0}, expected protocol Id: {1}, received protocol Id: {2}",
                    BitConverter.ToString(protocolHeader),
                    BitConverter.ToString(protocolId),
                    BitConverter.ToString(receivedProtocolId));
                return false;
            }

            // The request id is compared starting at offset 4, right after the protocol id.
            if (!Helpers.CompareSequence(protocolHeader, requestId, 4))
            {
                var receivedRequestId = new byte[4];
                Buffer.BlockCopy(protocolHeader, 4, receivedRequestId, 0, 4);
                Log.ErrorFormat(
                    "Invalid response from device. Protocol header contains invalid protocol Id. Protocol header: {0}, expected protocol Id: {1}, received protocol Id: {2}",
                    BitConverter.ToString(protocolHeader),
                    BitConverter.ToString(requestId),
                    BitConverter.ToString(receivedRequestId));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Raw read of up to count bytes into array at offset. It returns -1 for a null or closed
        /// port or any exception; otherwise it returns the count from ReadAsyncWithCancellation.
        /// </summary>
        public async Task<int> ReadAsync(SerialPort port, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {

            if (port == null || !port.IsOpen)
            {
                return -1;
            }

            try
            {
                return await port.BaseStream.ReadAsyncWithCancellation(array, offset, count, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to read from : {0}. Reason : {1}", port.PortName, ex);
                return -1;
            }
        }
    }
}
