/*
 * Opens, reads, writes and watches a named serial port for the Port base class, turning each
 * operation into a Task. Opening runs on a worker task: it tries a baud rate chosen from
 * DeviceType, then falls back to 115200. Reads and writes wrap the APM Begin/End calls of the
 * port's BaseStream in small state objects whose tasks report the outcome as a value rather than
 * an exception. _port and _stream are shared by every operation and are detached atomically by
 * Release. The wait methods release the port first, then poll the system's port names until the
 * name disappears or reappears.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Runtime.CompilerServices;

namespace Jalterex.FirmwareUpdater
{
    internal sealed class ComPort : Port
    {
        /// <summary>
        /// The open SerialPort and its BaseStream. Both are set together by TryOpen and nulled
        /// together by Release.
        /// </summary>
        private SerialPort _port;
        private Stream _stream;

        public ComPort(string name, DeviceType deviceType)
            : base(PortType.COM, name, deviceType)
        { }

        protected override Task<bool> OpenImpl(CancellationToken cancellationToken)
        {
            // An already open port with a stream is reused, so repeated opens do not reopen the
            // device.
            if ((_port?.IsOpen ?? false) && _stream != null)
                return Task.FromResult(true);

            Release(ref _port, ref _stream);

            // The instance is passed as the task state, so the lambda captures nothing. The token
            // only stops a task that has not started yet; it cannot interrupt an open in progress.
            return Task.Factory.StartNew(x => ((ComPort)x).DoOpenAsyncImpl(), this, cancellationToken);
        }

        private bool DoOpenAsyncImpl()
        {
            int BaudRate()
            {
                switch (DeviceType)
                {
                    case DeviceType.FMB:
                        return 921600;
                    case DeviceType.TSM:
                        return 19200;
                    default:
                        return 115200;
                }
            }

            // For example, TSM tries 19200 first and, if that fails, 115200. A device that
            // defaults to 115200 gets a single attempt, with no repeat.
            var baudRate = BaudRate();
            if (baudRate != 115200 && TryOpen(baudRate, ref _port, ref _stream))
                return true;
            return TryOpen(115200, ref _port, ref _stream);
        }

        private bool TryOpen(int baudRate, ref SerialPort port, ref Stream stream)
        {
            try
            {
                // 8 data bits, no parity and one stop bit. DTR and RTS are asserted, and reads and
                // writes time out after five seconds.
                port = new SerialPort(Name, baudRate, Parity.None, 8, StopBits.One)
                {
                    Encoding = Encoding.ASCII,
                    Handshake = Handshake.None,
                    NewLine = "\r",
                    DtrEnable = true,
                    RtsEnable = true,
                    WriteTimeout = 5000,
                    ReadTimeout = 5000,
                };
                port.Open();
                stream = port.BaseStream;
                return port.IsOpen;
            }
            catch (Exception exception)
            {
                Log.Error($"TryOpen({baudRate})", exception);
                // Nulls the caller's references through ref, so a failed attempt leaves no
                // half-open port in the fields.
                Release(ref port, ref stream);
                return false;
            }
        }


        protected override Task<bool> CloseImpl(CancellationToken cancellationToken)
        {
            Release(ref _port, ref _stream);
            return Task.FromResult(true);
        }

        private sealed class WriteState
        {
            /// <summary>
            /// A single static callback serves every write; the per-call WriteState travels as
            /// AsyncState.
            /// </summary>
            public static readonly AsyncCallback Callback = x => ((WriteState)x.AsyncState).OnCompleted(x);

            private readonly ComPort _port;
            private readonly Stream _stream;
            private CancellationTokenRegistration _registration;
            private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();
            public Task<bool> Task { get { return _completion.Task; } }

            public WriteState(ComPort port, Stream stream, CancellationToken cancellationToken)
            {
                _port = port;
                _stream = stream;

                // A default token cannot be cancelled, so nothing is registered. _registration
                // then stays default, and disposing it does nothing.
                if (cancellationToken.CanBeCanceled)
                    _registration = cancellationToken.Register(x => ((WriteState)x).OnCancelled(), this, false);
            }

            private void OnCancelled()
            {
                // Cancelling does not stop the pending BeginWrite. When it later completes,
                // OnCompleted still calls EndWrite, but its TrySetResult has no effect because the
                // task already holds false.
                Release();

                _port.OnWriteCancelled();
                _completion.TrySetResult(false);
            }

            private void OnCompleted(IAsyncResult result)
            {
                Release();

                // EndWrite rethrows any failure from the write. The failure is logged and turned
                // into a false result, so the returned task never faults.
                try
                {
                    _stream.EndWrite(result);
                    _port.OnWriteCompleted();
                    _completion.TrySetResult(true);
                }
                catch (Exception exception)
                {
                    _port.OnWriteError(exception);
                    _completion.TrySetResult(false);
                }
            }

            private void Release()
            {
                _registration.Dispose();
            }
        }

        private void OnWriteCompleted()
        {
            Log.Info("Written");
        }

        private void OnWriteError(Exception exception)
        {
            Log.Error("Write error: ", exception);
        }

        private void OnWriteCancelled()
        {
            Log.Warn("Write Cancelled");
        }

        protected override Task<bool> WriteImpl(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            // A local copy is taken so that a concurrent Release that nulls _stream cannot change
            // the stream between the null check and BeginWrite.
            var stream = _stream;
            if (stream == null) return Task.FromResult(false);

            var state = new WriteState(this, stream, cancellationToken);
            // The callback may run synchronously inside BeginWrite. The task is still returned,
            // already completed.
            stream.BeginWrite(array, offset, count, WriteState.Callback, state);
            return state.Task;
        }

        private sealed class ReadState
        {
            public static readonly AsyncCallback Callback = x => ((ReadState)x.AsyncState).OnCompleted(x);

            private readonly ComPort _port;
            private readonly Stream _stream;
            private CancellationTokenRegistration _registration;
            private readonly TaskCompletionSource<int> _completion = new TaskCompletionSource<int>();
            public Task<int> Task { get { return _completion.Task; } }

            public ReadState(ComPort port, Stream stream, CancellationToken cancellationToken)
            {
                _port = port;
                _stream = stream;

                if (cancellationToken.CanBeCanceled)
                    _registration = cancellationToken.Register(x => ((ReadState)x).OnCancelled(), this, false);
            }

            private void OnCancelled()
            {
                Release();

                _port.OnReadCancelled();
                // -1 marks cancellation or failure. It differs from a completed read that returns
                // 0 bytes.
                _completion.TrySetResult(-1);
            }

            private void OnCompleted(IAsyncResult result)
            {
                Release();

                try
                {
                    // The number of bytes EndRead actually placed in the array. It can be fewer
                    // than count.
                    var count = _stream.EndRead(result);
                    _port.OnReadCompleted();
                    _completion.TrySetResult(count);
                }
                catch (Exception exception)
                {
                    _port.OnReadError(exception);
                    _completion.TrySetResult(-1);
                }
            }

            private void Release()
            {
                _registration.Dispose();
            }
        }

        private void OnReadCompleted()
        {
        }

        private void OnReadError(Exception exception)
        {
            Log.Error("Read error: ", exception);
        }

        private void OnReadCancelled()
        {
            Log.Warn("Read cancelled");
        }

        protected override Task<int> ReadImpl(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            var stream = _stream;
            // Without an open stream the read reports -1 at once, just like a failed read.
            if (stream == null) return Task.FromResult(-1);

            var state = new ReadState(this, stream, cancellationToken);
            stream.BeginRead(array, offset, count, ReadState.Callback, state);
            return state.Task;
        }

        protected override async Task<bool> WaitForRemovalImpl(CancellationToken cancellationToken)
        {
            // The handle is dropped first, so this process does not keep the device held while it
            // waits for it to go away.
            Release(ref _port, ref _stream);

            while (!cancellationToken.IsCancellationRequested)
            {
                var ports = SerialPort.GetPortNames();
                var found = false;
                foreach (var port in ports)
                {
                    // Names are compared without regard to case, so "com3" matches "COM3".
                    if (string.Equals(port, Name, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return true;

                try
                {
                    // The port names are polled every 10 ms. On cancellation the exception is
                    // swallowed; the loop condition then ends the wait with false.
                    await Task.Delay(10, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }

            return false;
        }

        protected override async Task<bool> WaitForArrivalImpl(CancellationToken cancellationToken)
        {
            Release(ref _port, ref _stream);

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The delay comes before each check, so arrival is seen no sooner than one
                    // second after the call. The continue sends cancellation back to the loop
                    // test, which returns false.
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    continue;
                }

                var ports = SerialPort.GetPortNames();
                foreach (var port in ports)
                {
                    if (string.Equals(port, Name, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }

            return false;
        }

        public override void Dispose()
        {
            Release(ref _port, ref _stream);
        }

        private void Release(ref SerialPort port, ref Stream stream)
        {
            // Interlocked.Exchange takes the object and nulls the field in one step, so two
            // concurrent releases never close the same object twice. The stream goes before the
            // port that owns it.
            Release(Interlocked.Exchange(ref stream, null));
            Release(Interlocked.Exchange(ref port, null));
        }

        private void Release(SerialPort port)
        {
            if (port == null) return;

            // Close and Dispose are guarded separately, so a failing Close still lets Dispose run.
            // Errors are only logged and never propagate to the caller.
            try
            {
                port.Close();
            }
            catch (Exception exception)
            {
                Log.Warn("Release - Port.Close()", exception);
            }

            try
            {
                port.Dispose();
            }
            catch (Exception exception)
            {
                Log.Warn("Release - Port.Dispose()", exception);
            }
        }

        private void Release(Stream stream)
        {
            if (stream == null)
                return;

            // This follows the same pattern as the SerialPort overload. Each step is tried on its
            // own, and failures become warnings.
            try
            {
                stream.Close();
            }
            catch (Exception exception)
            {
                Log.Warn("Release - Stream.Close()", exception);
            }

            try
            {
                stream.Dispose();
            }
            catch (Exception exception)
            {
                Log.Warn("Release - Stream.Dispose()", exception);
            }
        }
    }
}
