/*
 * Wraps a device port so that open, close, write, read and waits for device removal or arrival all
 * go through one pattern. Each public operation tries to take a single-slot semaphore without
 * waiting, builds a cancellation token that also fires after an optional timeout, calls the
 * abstract implementation, logs the outcome and then releases the semaphore. Subclasses supply
 * only the Impl methods. Errors, cancellation and lock contention come back as false (or -1 for
 * reads) instead of exceptions. The exception is a token that is already cancelled when the lock
 * is tried.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// Base class for concrete ports. It holds the identity fields and serialises access to the
    /// Impl methods through one semaphore shared by every operation.
    /// </summary>
    public abstract class Port : IPort
    {
        /// <summary>
        /// Logger named after the port, so each instance's messages can be told apart; subclasses
        /// log through it too.
        /// </summary>
        protected readonly ILog Log;
        /// <summary>
        /// Single-slot semaphore held for the whole duration of any one public operation, so at
        /// most one Impl call runs at a time per port.
        /// </summary>
        readonly SemaphoreSlim _lock;

        /// <summary>
        /// Mutable after construction through SetDeviceType; it is not guarded by _lock.
        /// </summary>
        DeviceType _deviceType;

        protected Port(PortType type, string name, DeviceType deviceType = DeviceType.Unknown)
        {
            Log = LogManager.GetLogger($"PORT[{name}]");
            Log.Info("Created");

            // Initial count 1 and maximum 1, so Release must be called exactly once for each
            // successful Wait; every operation does so in its finally block.
            _lock = new SemaphoreSlim(1, 1);

            Type = type;
            Name = name;
            _deviceType = deviceType;
        }

        public PortType Type { get; }
        public string Name { get; }
        public DeviceType DeviceType => _deviceType;
        /// <summary>
        /// Replaces the device type at any time, even while another operation holds the lock, and
        /// logs the new value.
        /// </summary>
        public void SetDeviceType(DeviceType deviceType)
        {
            Log.InfoFormat("DeviceType <= {0}", deviceType);
            _deviceType = deviceType;
        }

        /// <summary>
        /// Implementations should observe the token, because the public wrappers rely on it alone
        /// to enforce the timeout.
        /// </summary>
        protected abstract Task<bool> OpenImpl(CancellationToken cancellationToken);
        protected abstract Task<bool> CloseImpl(CancellationToken cancellationToken);
        protected abstract Task<bool> WriteImpl(byte[] array, int offset, int count, CancellationToken cancellationToken);
        protected abstract Task<int> ReadImpl(byte[] array, int offset, int count, CancellationToken cancellationToken);
        protected abstract Task<bool> WaitForRemovalImpl(CancellationToken cancellationToken);
        protected abstract Task<bool> WaitForArrivalImpl(CancellationToken cancellationToken);

        /// <summary>
        /// A timeout of 0 or less adds no time limit, so only the caller's token can stop the open.
        /// A positive timeout is in milliseconds.
        /// </summary>
        public async Task<bool> OpenAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Zero-millisecond wait: if another operation already holds the lock, this call fails
            // at once instead of queueing. If the token is already cancelled, Wait throws
            // OperationCanceledException here, outside the try, so the caller sees the exception.
            if (!_lock.Wait(0, cancellationToken))
            {
                Log.Error("Open failed. Unable to aquire lock.");
                return false;
            }

            CancellationTokenSource timeoutCancellationTokenSource = null;
            CancellationTokenSource linkedCancellationTokenSource = null;
            try
            {
                // For example, timeout 5000 cancels the token after five seconds; the -1 default
                // used by Write and Read skips this block.
                if (timeout > 0)
                {
                    timeoutCancellationTokenSource = new CancellationTokenSource();
                    timeoutCancellationTokenSource.CancelAfter(timeout);
                    // A token that cannot be cancelled (such as the default) has nothing to link,
                    // so the timeout source is used directly. Both variables then refer to the
                    // same source, and the second Dispose in finally has no further effect.
                    linkedCancellationTokenSource =
                        cancellationToken.CanBeCanceled
                            ? CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                                cancellationToken)
                            : timeoutCancellationTokenSource;
                    // From here on the combined token replaces the caller's, so either the timeout
                    // or the caller's cancellation stops the Impl call.
                    cancellationToken = linkedCancellationTokenSource.Token;
                }

                // ConfigureAwait(false) lets the continuation, including the finally that releases
                // the lock, run without returning to the caller's synchronization context.
                var result = await OpenImpl(cancellationToken).ConfigureAwait(false);
                if (result)
                {
                    Log.Info("Opened");
                }
                else
                {
                    Log.Error("Open failed.");
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                // Covers both caller cancellation and timeout expiry; the two are not
                // distinguished in the result or the log.
                Log.Error("Open cancelled.");
                return false;
            }
            catch (Exception e)
            {
                // Any other exception from the implementation is logged with its details and
                // turned into a plain false.
                Log.Error("Open failed.", e);
                return false;
            }
            finally
            {
                // Released before the sources are disposed, on every path that passed the Wait
                // above.
                _lock.Release();
                linkedCancellationTokenSource?.Dispose();
                timeoutCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as OpenAsync, with CloseImpl.
        /// </summary>
        public async Task<bool> CloseAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!_lock.Wait(0, cancellationToken))
            {
                Log.Error("Close failed. Unable to aquire lock.");
                return false;
            }

            CancellationTokenSource timeoutCancellationTokenSource = null;
            CancellationTokenSource linkedCancellationTokenSource = null;
            try
            {
                if (timeout > 0)
                {
                    timeoutCancellationTokenSource = new CancellationTokenSource();
                    timeoutCancellationTokenSource.CancelAfter(timeout);
                    linkedCancellationTokenSource =
                        cancellationToken.CanBeCanceled
                            ? CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                                cancellationToken)
                            : timeoutCancellationTokenSource;
                    cancellationToken = linkedCancellationTokenSource.Token;
                }

                var result = await CloseImpl(cancellationToken).ConfigureAwait(false);
                if (result)
                {
                    Log.Info("Closed");
                }
                else
                {
                    Log.Error("Close failed.");
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                Log.Error("Close cancelled.");
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Close failed.", e);
                return false;
            }
            finally
            {
                _lock.Release();
                linkedCancellationTokenSource?.Dispose();
                timeoutCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Same lock, timeout and error handling as OpenAsync. Here timeout defaults to -1, meaning
        /// no time limit. The array slice given by offset and count is passed to WriteImpl
        /// unchanged.
        /// </summary>
        public async Task<bool> WriteAsync(byte[] array, int offset, int count, int timeout = -1, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!_lock.Wait(0, cancellationToken))
            {
                Log.Warn("Write failed. Unable to aquire lock.");
                return false;
            }

            CancellationTokenSource timeoutCancellationTokenSource = null;
            CancellationTokenSource linkedCancellationTokenSource = null;
            try
            {
                if (timeout > 0)
                {
                    timeoutCancellationTokenSource = new CancellationTokenSource();
                    timeoutCancellationTokenSource.CancelAfter(timeout);
                    linkedCancellationTokenSource =
                        cancellationToken.CanBeCanceled
                            ? CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                                cancellationToken)
                            : timeoutCancellationTokenSource;
                    cancellationToken = linkedCancellationTokenSource.Token;
                }

                // Logs the outgoing bytes before the write, so they appear in the log even if the
                // write then fails or is cancelled.
                Log.InfoFormat("Writing {0} bytes:\n{1}", count, array.Prettify(offset, count));
                var result = await WriteImpl(array, offset, count, cancellationToken).ConfigureAwait(false);
                if (result)
                {
                    Log.Debug($"Written.");
                }
                else
                {
                    Log.Error("Write failed.");
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                Log.Error("Write cancelled");
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Write failed.", e);
                return false;
            }
            finally
            {
                _lock.Release();
                linkedCancellationTokenSource?.Dispose();
                timeoutCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Returns the byte count from ReadImpl, or -1 when the lock is busy, the read is cancelled
        /// or times out, or an exception occurs. Lock and timeout handling match OpenAsync.
        /// </summary>
        public async Task<int> ReadAsync(byte[] array, int offset, int count, int timeout = -1, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!_lock.Wait(0, cancellationToken))
            {
                Log.Error("Read failed. Unable to aquire lock.");
                // -1 is the failure value here because a read reports a count, not a bool.
                return -1;
            }

            CancellationTokenSource timeoutCancellationTokenSource = null;
            CancellationTokenSource linkedCancellationTokenSource = null;
            try
            {
                if (timeout > 0)
                {
                    timeoutCancellationTokenSource = new CancellationTokenSource();
                    timeoutCancellationTokenSource.CancelAfter(timeout);
                    linkedCancellationTokenSource =
                        cancellationToken.CanBeCanceled
                            ? CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                                cancellationToken)
                            : timeoutCancellationTokenSource;
                    cancellationToken = linkedCancellationTokenSource.Token;
                }

                var result = await ReadImpl(array, offset, count, cancellationToken).ConfigureAwait(false);
                // Only a positive count is logged as data; a result of 0 is logged as a failure
                // yet still returned as 0, not -1.
                if (result > 0)
                {
                    Log.InfoFormat("Read {0} bytes:\n{1}", result, array.Prettify(offset, result));
                }
                else
                {
                    Log.ErrorFormat("Read failed ({0})", result);
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                Log.Error("Read cancelled");
                return -1;
            }
            catch (Exception e)
            {
                Log.Error("Read failed", e);
                return -1;
            }
            finally
            {
                _lock.Release();
                linkedCancellationTokenSource?.Dispose();
                timeoutCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Holds the port's lock for the whole wait, so other operations on this port fail
        /// immediately until the removal is seen, the timeout expires or the wait is cancelled.
        /// </summary>
        public async Task<bool> WaitForRemovalAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!_lock.Wait(0, cancellationToken))
            {
                Log.Error("Wait for removal failed. Unable to aquire lock.");
                return false;
            }

            CancellationTokenSource timeoutCancellationTokenSource = null;
            CancellationTokenSource linkedCancellationTokenSource = null;
            try
            {
                if (timeout > 0)
                {
                    timeoutCancellationTokenSource = new CancellationTokenSource();
                    timeoutCancellationTokenSource.CancelAfter(timeout);
                    linkedCancellationTokenSource =
                        cancellationToken.CanBeCanceled
                            ? CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                                cancellationToken)
                            : timeoutCancellationTokenSource;
                    cancellationToken = linkedCancellationTokenSource.Token;
                }

                Log.Info("Waiting for removal ...");
                var result = await WaitForRemovalImpl(cancellationToken).ConfigureAwait(false);
                if (result)
                {
                    Log.Info("Wait for removal completed.");
                }
                else
                {
                    Log.Error("Wait for removal failed.");
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                Log.Error("Wait for removal cancelled.");
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Wait for removal failed.", e);
                return false;
            }
            finally
            {
                _lock.Release();
                linkedCancellationTokenSource?.Dispose();
                timeoutCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Counterpart of WaitForRemovalAsync using WaitForArrivalImpl, with the same locking,
        /// timeout and logging behaviour.
        /// </summary>
        public async Task<bool> WaitForArrivalAsync(int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!_lock.Wait(0, cancellationToken))
            {
                Log.Error("Wait for arrival failed. Unable to aquire lock.");
                return false;
            }

            CancellationTokenSource timeoutCancellationTokenSource = null;
            CancellationTokenSource linkedCancellationTokenSource = null;
            try
            {
                if (timeout > 0)
                {
                    timeoutCancellationTokenSource = new CancellationTokenSource();
                    timeoutCancellationTokenSource.CancelAfter(timeout);
                    linkedCancellationTokenSource =
                        cancellationToken.CanBeCanceled
                            ? CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                                cancellationToken)
                            : timeoutCancellationTokenSource;
                    cancellationToken = linkedCancellationTokenSource.Token;
                }

                Log.Info("Waiting for arrival ...");
                var result = await WaitForArrivalImpl(cancellationToken).ConfigureAwait(false);
                if (result)
                {
                    Log.Info("Wait for arrival completed.");
                }
                else
                {
                    Log.Error("Wait for arrival failed.");
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                Log.Error("Wait for arrival cancelled.");
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Wait for arrival failed.", e);
                return false;
            }
            finally
            {
                _lock.Release();
                linkedCancellationTokenSource?.Dispose();
                timeoutCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Does nothing here, and _lock is not disposed; subclasses override this to release their
        /// own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
