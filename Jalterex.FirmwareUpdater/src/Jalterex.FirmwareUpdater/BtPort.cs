/*
 * Connects to a Bluetooth device's serial-port service at an address given as text, and fits that
 * connection to the Port base class's open, close, read, write and wait hooks. Opening makes up to
 * five connection attempts, one second apart. The client and its socket are held in two fields
 * that are set together by TryOpen and cleared together by Release. Each write or read gets a
 * small state object that ties the socket's completion callback and the caller's cancellation
 * token to one task, and whichever finishes first sets the result. Arrival and removal are
 * detected by repeated device-discovery scans that look for the endpoint's address.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;

namespace Jalterex.FirmwareUpdater
{
    internal sealed class BtPort : Port
    {
        /// <summary>
        /// Fixed at construction, and its address is what every discovery scan matches against.
        /// </summary>
        private readonly BluetoothEndPoint _endpoint;
        /// <summary>
        /// Reads and writes proceed only when this client is connected and _socket is non-null.
        /// </summary>
        private BluetoothClient _client;
        private Socket _socket;

        /// <summary>
        /// The name must parse as a Bluetooth address, or construction throws ArgumentException.
        /// </summary>
        public BtPort(string name, DeviceType deviceType)
            : base(PortType.BlueTooth, name, deviceType)
        {
            BluetoothAddress address;

            if (!BluetoothAddress.TryParse(name, out address))
            {
                throw new ArgumentException(string.Format("{0} is not a bluetooth address.", name));
            }

            _endpoint = new BluetoothEndPoint(address, BluetoothService.SerialPort);
        }

        protected override async Task<bool> OpenImpl(CancellationToken cancellationToken)
        {
            // An already connected client that has a socket is reused, so a repeated open costs
            // nothing.
            if ((_client?.Connected ?? false) && _socket != null)
            {
                return true;
            }

            // Drops any dropped or half-open connection first, so each TryOpen starts from fresh
            // objects.
            Release(ref _client, ref _socket);

            // Cancellation is checked before each attempt. Example: if all five attempts fail, the
            // loop runs five attempts and five one-second delays, about five seconds, and then
            // returns false. If the token is cancelled during a delay, Task.Delay throws
            // OperationCanceledException instead of the method returning false.
            for (int i = 1; i <= 5 && !cancellationToken.IsCancellationRequested; ++i)
            {
                if (TryOpen())
                {
                    return true;
                }

                await Task
                        .Delay(1000, cancellationToken)
                        .ConfigureAwait(false);
            }

            return false;
        }

        protected override Task<bool> CloseImpl(CancellationToken cancellationToken)
        {
            // Always reports success, because Release logs close errors instead of throwing them.
            Release(ref _client, ref _socket);
            return Task.FromResult(true);
        }

        private void OnWriteCompleted(int written)
        {
        }

        private void OnWriteCancelled()
        {
            Log.Warn("Write cancelled");
        }

        private void OnWriteError(Exception exception)
        {
            Log.Warn("Write error: {0}", exception);
        }

        /// <summary>
        /// Returns false without sending if there is no connection. Otherwise the task becomes true
        /// when EndSend succeeds, and false on a send error or on cancellation.
        /// </summary>
        protected override Task<bool> WriteImpl(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            if (!(_client?.Connected ?? false) || _socket == null)
            {
                return Task.FromResult(false);
            }

            // If the token is already cancelled, Register runs the cancellation callback at once.
            // The task is then already false before BeginSend starts.
            WriteState state = new WriteState(this, _socket, cancellationToken);

            _socket.BeginSend(array, offset, count, SocketFlags.None, WriteState.Callback, state);

            return state.Task;
        }

        private void OnReadCompleted(int received)
        {
        }

        private void OnReadCancelled()
        {
            Log.Error("Read cancelled");
        }

        private void OnReadError(Exception exception)
        {
            Log.Error("Read error: ", exception);
        }

        /// <summary>
        /// Returns -1 if there is no connection. Otherwise the task yields the byte count received,
        /// or -1 on an error or on cancellation.
        /// </summary>
        protected override Task<int> ReadImpl(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            if (!(_client?.Connected ?? false) || _socket == null)
            {
                return Task.FromResult(-1);
            }

            ReadState state = new ReadState(this, cancellationToken);

            // The task-based ReceiveAsync is wrapped as an IAsyncResult, so ReadState can use the
            // same callback shape as writes. The token goes to ReceiveAsync and is also registered
            // in ReadState.
            TaskToAsyncResult.Begin(_socket.ReceiveAsync(new ArraySegment<byte>(array, offset, count), SocketFlags.None, cancellationToken).AsTask(), ReadState.Callback, state);

            return state.Task;
        }

        /// <summary>
        /// Starts one scan after another until a scan finishes without seeing the address. A Found
        /// or Cancelled result starts another scan while the token is not cancelled.
        /// </summary>
        protected override async Task<bool> WaitForRemovalImpl(CancellationToken cancellationToken)
        {
            BluetoothAddress address = _endpoint.Address;

            while (!cancellationToken.IsCancellationRequested)
            {
                if (await new DiscoverDeviceState(address, cancellationToken).BeginAsync().ConfigureAwait(false) == DiscoverDeviceResult.NotFound)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works like WaitForRemovalImpl but waits for Found. It returns false only once the token
        /// is cancelled.
        /// </summary>
        protected override async Task<bool> WaitForArrivalImpl(CancellationToken cancellationToken)
        {
            BluetoothAddress address = _endpoint.Address;

            while (!cancellationToken.IsCancellationRequested)
            {
                if (await new DiscoverDeviceState(address, cancellationToken).BeginAsync().ConfigureAwait(false) == DiscoverDeviceResult.Found)
                {
                    return true;
                }
            }

            return false;
        }

        public override void Dispose()
        {
            Release(ref _client, ref _socket);
        }

        /// <summary>
        /// Interlocked.Exchange takes each reference and nulls the field in one step, so only one
        /// caller gets a non-null object to close. The socket is released before the client that
        /// owns it.
        /// </summary>
        private void Release(ref BluetoothClient client, ref Socket socket)
        {
            Release(Interlocked.Exchange(ref socket, null));
            Release(Interlocked.Exchange(ref client, null));
        }

        /// <summary>
        /// Close and Dispose sit in separate try blocks, so a failure in one still lets the other
        /// run. Errors are logged and not rethrown.
        /// </summary>
        private void Release(BluetoothClient client)
        {
            if (client != null)
            {
                try
                {
                    client.Close();
                }
                catch (Exception e)
                {
                    Log.Error("Release - Client.Close()", e);
                }

                try
                {
                    client.Dispose();
                }
                catch (Exception e)
                {
                    Log.Error("Release - Client.Dispose()", e);
                }
            }
        }

        /// <summary>
        /// Close(0) passes a zero-second timeout, so the socket is not held open to send data still
        /// queued.
        /// </summary>
        private void Release(Socket socket)
        {
            if (socket != null)
            {
                try
                {
                    socket.Close(0);
                }
                catch (Exception e)
                {
                    Log.Warn("Release - Stream.Close()", e);
                }

                try
                {
                    socket.Dispose();
                }
                catch (Exception e)
                {
                    Log.Warn("Release - Stream.Dispose()", e);
                }
            }
        }

        /// <summary>
        /// Connect blocks the calling thread until it succeeds or throws. On failure both fields
        /// are reset, so OpenImpl's next attempt starts clean. _socket is the client's own
        /// underlying socket.
        /// </summary>
        private bool TryOpen()
        {
            try
            {
                _client = new BluetoothClient();
                _client.Connect(_endpoint);
                _socket = _client.Client;
                return true;
            }
            catch (Exception e)
            {
                Log.Error("TryOpen()", e);
                Release(ref _client, ref _socket);
                return false;
            }
        }

        /// <summary>
        /// Turns BeginSend's callback and the caller's token into one Task&lt;bool&gt;. Whichever
        /// of completion or cancellation comes first sets the result, and the later TrySetResult
        /// has no effect.
        /// </summary>
        private sealed class WriteState
        {
            private readonly BtPort _port;
            private readonly Socket _socket;
            private CancellationTokenRegistration _registration;
            private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();

            /// <summary>
            /// Static, so one delegate serves every write; the state object travels in AsyncState.
            /// </summary>
            public static readonly AsyncCallback Callback = x =>
            {
                ((WriteState)x.AsyncState).OnCompleted(x);
            };

            public WriteState(BtPort port, Socket socket, CancellationToken cancellationToken)
            {
                _port = port;
                _socket = socket;

                if (cancellationToken.CanBeCanceled)
                {
                    // Passing false means the cancellation callback runs on the thread that
                    // cancels the token, not through a synchronization context.
                    _registration = cancellationToken.Register(x => ((WriteState)x).OnCancelled(), this, false);
                }
            }

            public Task<bool> Task
            {
                get { return _completion.Task; }
            }

            private void OnCompleted(IAsyncResult result)
            {
                // The registration is disposed first, so a later cancellation cannot run
                // OnCancelled for a write that has already finished.
                Release();

                try
                {
                    int written  = _socket.EndSend(result);
                    _port.OnWriteCompleted(written);
                    _completion.TrySetResult(true);
                }
                catch (Exception e)
                {
                    _port.OnWriteError(e);
                    // Errors come back as false, not as a faulted task, so callers never see the
                    // exception itself.
                    _completion.TrySetResult(false);
                }
            }

            /// <summary>
            /// Ends only the task, with false. The pending BeginSend is not stopped and may still
            /// finish later.
            /// </summary>
            private void OnCancelled()
            {
                Release();

                _port.OnWriteCancelled();
                _completion.TrySetResult(false);
            }

            private void Release()
            {
                _registration.Dispose();
            }
        }

        /// <summary>
        /// Follows the same pattern as WriteState for reads, with -1 as the result for an error or
        /// cancellation.
        /// </summary>
        private sealed class ReadState
        {
            private readonly BtPort _port;
            private CancellationTokenRegistration _registration;
            private readonly TaskCompletionSource<int> _completion = new TaskCompletionSource<int>();

            public static readonly AsyncCallback Callback = x =>
            {
                ((ReadState)x.AsyncState).OnCompleted(x);
            };

            public ReadState(BtPort port, CancellationToken cancellationToken)
            {
                _port = port;

                if (cancellationToken.CanBeCanceled)
                {
                    _registration = cancellationToken.Register(x => ((ReadState)x).OnCancelled(), this, false);
                }
            }

            public Task<int> Task
            {
                get { return _completion.Task; }
            }

            private void OnCompleted(IAsyncResult result)
            {
                Release();

                try
                {
                    // Rethrows any exception from the wrapped ReceiveAsync task, cancellation
                    // included, and the catch below handles it.
                    int received = TaskToAsyncResult.End<int>(result);
                    _port.OnReadCompleted(received);
                    _completion.TrySetResult(received);
                }
                catch (Exception e)
                {
                    _port.OnReadError(e);
                    _completion.TrySetResult(-1);
                }
            }

            private void OnCancelled()
            {
                Release();

                _port.OnReadCancelled();
                _completion.TrySetResult(-1);
            }

            private void Release()
            {
                _registration.Dispose();
            }
        }

        private enum DiscoverDeviceResult
        {
            Cancelled,
            Found,
            NotFound,
        }

        /// <summary>
        /// Runs one Bluetooth inquiry. It resolves to Found as soon as the address appears in a
        /// progress or completion batch, and to Cancelled if the scan or the token is cancelled.
        /// Otherwise it resolves to NotFound when the scan ends.
        /// </summary>
        private sealed class DiscoverDeviceState
        {
            /// <summary>
            /// These static handlers get the owning instance back from UserState, which is the last
            /// argument given to DiscoverDevicesAsync.
            /// </summary>
            private static readonly EventHandler<DiscoverDevicesEventArgs> Progress = (o, e) => ((DiscoverDeviceState)e.UserState).OnProgress(o, e);
            private static readonly EventHandler<DiscoverDevicesEventArgs> Complete = (o, e) => ((DiscoverDeviceState)e.UserState).OnComplete(o, e);
            private readonly BluetoothComponent _component;
            private readonly BluetoothAddress _address;
            private CancellationTokenRegistration _registration;
            private readonly TaskCompletionSource<DiscoverDeviceResult> _completion = new TaskCompletionSource<DiscoverDeviceResult>();

            public DiscoverDeviceState(BluetoothAddress address, CancellationToken cancellationToken)
            {
                _address = address ?? throw new ArgumentNullException(nameof(address));

                if (cancellationToken.CanBeCanceled)
                {
                    // This is registered before the component is created. If the token is already
                    // cancelled, OnCancelled runs now while _component is still null, and the
                    // null-conditional there covers that case.
                    _registration = cancellationToken.Register(x => ((DiscoverDeviceState)x).OnCancelled(), this);
                }

                _component = new BluetoothComponent();
                _component.DiscoverDevicesProgress += Progress;
                _component.DiscoverDevicesComplete += Complete;
            }

            public Task<DiscoverDeviceResult> BeginAsync()
            {
                // Asks for up to 0xFF (255) devices and passes this instance as the user state.
                _component.DiscoverDevicesAsync(0xFF, true, false, false, true, this);
                return _completion.Task;
            }

            private void OnCancelled()
            {
                // The result is set before disposing, so scan events that arrive later cannot
                // change it.
                _completion.TrySetResult(DiscoverDeviceResult.Cancelled);
                _component?.Dispose();
            }

            private void OnProgress(object sender, DiscoverDevicesEventArgs e)
            {
                foreach (BluetoothDeviceInfo device in e.Devices)
                {
                    if (device.DeviceAddress == _address)
                    {
                        // A match ends the wait early, without waiting for the scan to complete.
                        _completion.TrySetResult(DiscoverDeviceResult.Found);
                        Release();
                        return;
                    }
                }

                // A progress batch ends the wait only on a match or a cancellation; an absent
                // address waits for OnComplete.
                if (e.Cancelled)
                {
                    _completion.TrySetResult(DiscoverDeviceResult.Cancelled);
                    Release();
                }
            }

            private void OnComplete(object sender, DiscoverDevicesEventArgs e)
            {
                foreach (BluetoothDeviceInfo device in e.Devices)
                {
                    if (device.DeviceAddress == _address)
                    {
                        _completion.TrySetResult(DiscoverDeviceResult.Found);
                        Release();
                        return;
                    }
                }

                if (e.Cancelled)
                {
                    _completion.TrySetResult(DiscoverDeviceResult.Cancelled);
                    Release();
                    return;
                }

                // The whole scan ended without the address, which WaitForRemovalImpl takes to mean
                // the device is gone.
                _completion.TrySetResult(DiscoverDeviceResult.NotFound);
                Release();
            }

            /// <summary>
            /// May run again if more events arrive after a result is set; TrySetResult keeps the
            /// first result.
            /// </summary>
            private void Release()
            {
                _component.Dispose();
                _registration.Dispose();
            }
        }
    }
}
