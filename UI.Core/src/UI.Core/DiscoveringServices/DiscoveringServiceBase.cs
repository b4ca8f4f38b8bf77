/*
 * Runs a repeating device scan for one connection type, started and stopped by Run and Stop
 * messages from the shared messenger. Each pass asks the subclass for the addresses now present,
 * announces known-good addresses that disappeared, then announces each new address in turn and
 * waits until an OK or invalid report for the same connection type ends that check. The
 * good-address set is shared by the scan loop and the messenger callbacks, so every access to it
 * is locked. A cancellation source and a semaphore together keep one scan loop per instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;
using UI.Core.Helpers;

namespace UI.Core.DiscoveringServices
{
    public abstract class DiscoveringServiceBase
    {
        /// <summary>
        /// Addresses reported good and still discovered; only OnOkAddress adds entries, and the
        /// scan loop drops those that vanish.
        /// </summary>
        private readonly HashSet<string> _activeAddresses = new HashSet<string>();
        /// <summary>
        /// Non-null while a scan loop started by Run is active; Stop swaps it to null and cancels
        /// it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// The pending check's completion source; the OK and invalid report handlers complete it so
        /// the scan loop can continue.
        /// </summary>
        private TaskCompletionSource<bool> _deviceCheckCompletionSource;
        private readonly ConnectionType _connectionType;
        /// <summary>
        /// Taken with TryWait in InfiniteDiscovering, so a second loop returns at once instead of
        /// queuing behind the first.
        /// </summary>
        private readonly AsyncSemaphore _semaphore = new AsyncSemaphore();

        protected readonly ILog Log;

        /// <summary>
        /// Creates the logger for the concrete subclass and subscribes all three handlers under
        /// that type as part of construction.
        /// </summary>
        protected DiscoveringServiceBase(ConnectionType connectionType)
        {
            _connectionType = connectionType;

            var type = GetType();

            Log = LogManager.GetLogger(type);

            Messenger.Instance.Subscribe<DiscoveringServiceStateEventArgs>(type, OnDiscoveringServiceStateChanged);
            Messenger.Instance.Subscribe<OkPortEventArgs>(type, OnOkAddress);
            Messenger.Instance.Subscribe<InvalidPortEventArgs>(type, OnInvalidAddress);
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Subclasses override this to refuse a Run message; when it returns false, Run only logs a
        /// warning and no scan starts.
        /// </summary>
        protected virtual bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// This is async void because it is a messenger callback, so exceptions from the scan loop
        /// are caught and logged here.
        /// </summary>
        private async void OnDiscoveringServiceStateChanged(DiscoveringServiceStateEventArgs e)
        {
            switch (e.State)
            {
                case DiscoveringServiceState.Stop:
                    // Taking the source out atomically means repeated Stop messages cancel it
                    // once, and a Stop with no scan running does nothing.
                    var cts = Interlocked.Exchange(ref _cancellationTokenSource, null);
                    if (cts != null)
                    {
                        cts.Cancel();
                    }

                    break;

                case DiscoveringServiceState.Run:
                    // Check if subclass is enabled
                    if (!IsEnabled())
                    {
                        // Disabled
                        Log.WarnFormat("{0} connection is disabled", _connectionType);
                        break;
                    }

                    // Enabled

                    var cancellationTokenSource = new CancellationTokenSource();
                    // Installs the new source only if none is set; if a scan already holds one,
                    // this Run does nothing more.
                    if (Interlocked.CompareExchange(ref _cancellationTokenSource, cancellationTokenSource, null) == null)
                    {
                        try
                        {
                            await InfiniteDiscovering(cancellationTokenSource.Token);
                        }
                        catch (Exception exception)
                        {
                            Log.Error("OnDiscoveringServiceStateChanged(...)", exception);
                        }
                        finally
                        {
                            // Clears the field only if it still holds this run's source, so a
                            // source installed by a later Run is not wiped.
                            Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);
                        }
                    }

                    break;

                default:
                    // Only Run and Stop are handled; any other state throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async Task<HashSet<string>> DiscoverDeviceList(CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();
            // Stays -1 in the log when DiscoverDeviceListCore throws, because it is set only after
            // that call returns.
            var result = -1;

            try
            {
                // Get list of new devices and run them checking
                var newDevices = await DiscoverDeviceListCore(cancellationToken).ConfigureAwait(false);
                result = newDevices.Count;
                return newDevices;
            }
            finally
            {
                sw.Stop();
                Log.InfoFormat("[{0}] Discovered {1} devices.", sw.Elapsed, result);
            }
        }

        /// <summary>
        /// Returns every address currently present for this connection type; the loop diffs the
        /// result against the good-address set.
        /// </summary>
        protected abstract Task<HashSet<string>> DiscoverDeviceListCore(CancellationToken cancellationToken);

        /// <summary>
        /// Loops until cancelled: discover, diff, announce removals, check each new address one
        /// after another, then pause. Cancellation ends it through OperationCanceledException;
        /// other exceptions reach the Run handler.
        /// </summary>
        private async Task InfiniteDiscovering(CancellationToken cancellationToken)
        {
            // Check is discovering already working
            // Only single discovery infinite task be allowed
            if (!_semaphore.TryWait())
            {
                Log.Warn("InfiniteDiscovering already running.");
                return;
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                OnStart();

                while (!cancellationToken.IsCancellationRequested)
                {
                    // Get list of new devices
                    var newDevices = await DiscoverDeviceList(cancellationToken).ConfigureAwait(false);
                    // Stops before diffing if Stop arrived while discovery was running.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Compare with saved snapshot and get changes
                    var addList = new HashSet<string>();
                    var removeList = new HashSet<string>();

                    // Generate removeList and addList
                    // then actualize active devices list
                    lock (_activeAddresses)
                    {
                        // Example: good set {COM3, COM5} and discovered {COM3, COM7} give
                        // removeList {COM5}, addList {COM7}, and a good set of {COM3}. Addresses
                        // that failed a check were never added, so they land in addList again on
                        // every pass.
                        removeList.UnionWith(_activeAddresses.Except(newDevices));
                        addList.UnionWith(newDevices.Except(_activeAddresses));
                        _activeAddresses.ExceptWith(removeList);
                    }

                    // Notify about removed devices 
                    foreach (var device in removeList)
                    {
                        Messenger.Instance.Send(new PortChangedEventArgs(device, PortState.Removed, _connectionType));
                        Log.DebugFormat("Address {0} removed", device);
                    }

                    // Perform connect to each port
                    foreach (var device in addList)
                    {
                        // Run check and Wait results
                        await CheckDeviceAsync(device).ConfigureAwait(false);
                    }

                    // Five-second pause between passes; cancelling the token during the wait
                    // throws and ends the loop.
                    await TaskEx.Delay(5000, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Device scan was cancelled.");
            }
            finally
            {
                // Runs on every exit after the semaphore is taken, including a cancellation seen
                // before OnStart, so listeners get a Stopped message; the release afterwards lets
                // a later Run start a new loop.
                OnStop();

                _semaphore.Release();

                Log.Debug("Device scan was completed.");
            }
        }

        protected virtual void OnStart()
        {
            Messenger.Instance.Send(new DiscoveringEventArgs(_connectionType, DiscoveringState.Running));
        }

        protected virtual void OnStop()
        {
            Messenger.Instance.Send(new DiscoveringEventArgs(_connectionType, DiscoveringState.Stopped));
        }

        /// <summary>
        /// Announces one address as Arrived and waits for a report to complete the stored
        /// completion source. There is no timeout, so the loop stays here until a report comes. An
        /// address that became good after the diff is skipped.
        /// </summary>
        private async Task CheckDeviceAsync(string device)
        {
            var sw = Stopwatch.StartNew();

            // Check is device still active
            // Activity means: device is scanning for now or device is already checked
            lock (_activeAddresses)
            {
                if (_activeAddresses.Contains(device))
                {
                    return;
                }
            }

            Log.DebugFormat("Next address: {0}", device);

            // Create TaskCompletionSource for check operation
            var deviceCheckTcs = new TaskCompletionSource<bool>();
            // Stored before the Arrived message is sent, so a report raised while Send runs
            // already finds it.
            _deviceCheckCompletionSource = deviceCheckTcs;

            // Run device check
            Messenger.Instance.Send(new PortChangedEventArgs(device, PortState.Arrived, _connectionType));

            // Wait while device will check
            await deviceCheckTcs.Task.ConfigureAwait(false);

            _deviceCheckCompletionSource = null;

            sw.Stop();

            Log.InfoFormat("[{0}] Checked device: {1}", sw.Elapsed, device);
        }

        /// <summary>
        /// Adds the address to the good set so later passes leave it out of addList, then resumes
        /// the waiting check. The port name is not compared with the address being checked.
        /// </summary>
        private void OnOkAddress(OkPortEventArgs e)
        {
            if (e.ConnectionType != _connectionType)
            {
                return;
            }

            Log.InfoFormat("Good address reported: {0}", e.PortName);

            // Add address to activeDevices, so we will tack it in account in next time
            bool added;
            lock (_activeAddresses)
            {
                added = _activeAddresses.Add(e.PortName);
            }

            if (added)
            {
                Log.InfoFormat("Good address added: {0}", e.PortName);
            }

            _deviceCheckCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Removes the address from the good set so the next pass treats it as new and checks it
        /// again, then resumes the waiting check. The loop does not read the false result.
        /// </summary>
        private void OnInvalidAddress(InvalidPortEventArgs e)
        {
            if (e.ConnectionType != _connectionType)
            {
                return;
            }

            Log.InfoFormat("Invalid address reported: {0}", e.PortName);

            // Remove address from   activeDevices, so we will increase chances for it to be detected in next time
            bool removed;
            lock (_activeAddresses)
            {
                removed = _activeAddresses.Remove(e.PortName);
            }

            if (removed)
            {
                Log.InfoFormat("Invalid address removed: {0}", e.PortName);
            }

            _deviceCheckCompletionSource.TrySetResult(false);
        }
    }
}
