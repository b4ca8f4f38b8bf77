/*
 * Manages a Bluetooth connection to a device's serial-port service and exposes it through ILink.
 * OpenAsync parses the address into an endpoint and connects on a background task, retrying while
 * the socket is reported busy. Every read and write hands the current client to the shared reader
 * or writer, and refuses the work while not connected. The single client field is the state all
 * members share: it is set by each connect attempt and cleared by Close. A link must be closed
 * before it can be opened again.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using log4net;
using Jalterex.Functional;
using Microsoft.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    sealed class BlueToothLink : ILink
    {
        /// <summary>
        /// Starts with a placeholder name and is replaced in CreateEndPoint so later log lines
        /// carry the device address.
        /// </summary>
        ILog _log = LogManager.GetLogger("Bluetooth link [-]");
        /// <summary>
        /// Null means no link exists; Close swaps it to null atomically.
        /// </summary>
        BluetoothClient _blueToothClient;
        readonly BlueToothWriter _writer = new BlueToothWriter();
        readonly BlueToothReader _reader = new BlueToothReader();

        public string Address => _blueToothClient?.RemoteEndPoint.Address.ToString();

        public bool LinkCreated => _blueToothClient != null;

        public bool Connected => _blueToothClient?.Connected ?? false;

        public Task<Result> OpenAsync(string address, CancellationToken cancellationToken)
        {
            // LinkCreated also catches a client that exists but is not connected, so a caller must
            // call Close before opening a new address.
            if (Connected || LinkCreated)
            {
                _log.ErrorFormat("Link not closed. Address {0} rejected", address);
                return TaskEx.FromResult(Result.Fail($"Link not closed. Address {address} rejected", _log));
            }
            // The token only governs whether the task starts; once running, the endpoint creation
            // and connect are not cancelled by it. The connect runs only if the address parsed.
            return TaskEx.Run(() =>
            CreateEndPoint(address).OnSuccess(endpoint =>
            ConnectInternal(endpoint)), 
            cancellationToken);
        }

        Result<BluetoothEndPoint> CreateEndPoint(string address)
        {
            // The logger is renamed before validation, so even an invalid address appears in the
            // log name.
            _log = LogManager.GetLogger($"Bluetooth link [{address}]");
            if (!BluetoothAddress.TryParse(address, out BluetoothAddress addr))
                return Result.Fail<BluetoothEndPoint>("Invalid bluetooth address", _log);

            return Result.Ok(new BluetoothEndPoint(addr, BluetoothService.SerialPort));
        }

        async Task<Result> ConnectInternal(BluetoothEndPoint endpoint)
        {
            const int maxAttempts = 3;

            await TaskEx.Delay(100).ConfigureAwait(false);

            var connected = false;
            var attempt = 1;

            //if the socket is still in use, connecting fails with an invalid argument error (10022).
            //solution- retry to connect
            while (!connected)
            {
                // Each attempt waits first, giving a socket still in use time to be released.
                await TaskEx.Delay(100).ConfigureAwait(false);

                try
                {
                    _log.Debug("Connecting");
                    // A new client is needed per attempt because a failed one is disposed by Close
                    // in the catch.
                    _blueToothClient = new BluetoothClient();
                    _blueToothClient.Connect(endpoint);
                    connected = true;
                }
                catch (SocketException e)
                {
                    // The failed client is released before deciding whether to retry, so a
                    // returned failure leaves no link behind.
                    Close();
                    if (e.NativeErrorCode != 10022)
                        return Result.Fail(e.Message, _log);

                    // With maxAttempts 3: attempts 1 and 2 hitting error 10022 log a warning and
                    // loop; a third 10022 returns failure, so Connect is called at most three
                    // times.
                    if (attempt >= maxAttempts)
                        return Result.Fail($"{e.Message}. Socket might still be in use, tried to connect {maxAttempts} times", _log);

                    _log.Warn($"Socket might still be in use. Trying to reconnect {attempt} out of {maxAttempts} times");
                    attempt++;
                }
                catch (Exception e)
                {
                    // Any non-socket error ends the loop at once without a retry.
                    Close();
                    return Result.Fail(e.Message, _log);
                }

                await TaskEx.Delay(10).ConfigureAwait(false);
            }

            return _blueToothClient.Connected
                ? Result.Ok()
                : Result.Fail("Failed to connect", _log);
        }

        public void Close()
        {
            // Taking the client out with Interlocked.Exchange means only one caller gets to
            // dispose it; a second Close finds null and returns.
            var client = Interlocked.Exchange(ref _blueToothClient, null);
            if (client == null)
                return;

            // Close and Dispose are guarded separately so an error while closing still lets the
            // client be disposed.
            try
            {
                if (client.Connected)
                    client.Close();
            }
            catch (Exception e)
            {
                _log.Error("CloseConnection - Close", e);
            }

            try
            {
                client.Dispose();
            }
            catch (Exception e)
            {
                _log.Error("CloseConnection - Dispose", e);
            }
        }

        public Task<int> ReadAsync(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            _log.DebugFormat("Reading. Cancellation requested: {0}", cancellationToken.IsCancellationRequested);

            if (Connected)
                return _reader.ReadAsync(_blueToothClient, array, offset, count, cancellationToken);

            _log.Error("Bluetooth not connected");
            // Signals no connection with -1 instead of throwing.
            return TaskEx.FromResult(-1);
        }

        public Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, byte[] expectedEnd = null)
        {
            _log.DebugFormat("Reading. Cancelation requested: {0}", cancellationToken.IsCancellationRequested);

            if (Connected)
                return _reader.ReadAsync(_blueToothClient, cancellationToken, expectedEnd);

            _log.Error("Bluetooth not connected");
            // The default Maybe is returned when not connected.
            return TaskEx.FromResult(default(Maybe<Response>));
        }

        public Task<Maybe<Response>> ReadAsync(byte[] protocolId, byte[] commandId, CancellationToken cancellationToken)
        {
            _log.DebugFormat("Reading. Cancelation requested: {0}", cancellationToken.IsCancellationRequested);

            if (!Connected)
            {
                _log.Error("Bluetooth not connected");
                return TaskEx.FromResult(default(Maybe<Response>));
            }
            return _reader.ReadAsync(_blueToothClient, protocolId, commandId, cancellationToken);
        }
        
        public Task<bool> WriteAsync(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
             _log.DebugFormat("Writing. Cancelation requested: {0}", cancellationToken.IsCancellationRequested);

            // Unlike the reads, this returns false without logging an error.
            if (!Connected)
                return TaskEx.FromResult(false);

            return _writer.WriteAsync(_blueToothClient, array, offset, count, cancellationToken);
        }

        public Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken)
        {
             _log.DebugFormat("Writing. Cancelation requested: {0}", cancellationToken.IsCancellationRequested);

            if (!Connected)
                return TaskEx.FromResult(Result.Fail("Bluetooth not connected", _log));

            return _writer.WriteAsync(_blueToothClient, command, cancellationToken);
        }
    }
}
