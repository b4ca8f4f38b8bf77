/*
 * Sends Bluetooth scan and discovery commands over Link and turns each reply into a Result of
 * BluetoothControlInfo. Every method follows the same sequence: take _semaphore, write one
 * command, read one response ending in a carriage return within Timeout, parse it with
 * GetBluetoothControlInfo, then release the semaphore. Holding the semaphore across both the write
 * and the read keeps another caller's command from landing between a request and its reply.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Interfaces;
using SerialPortWrapper;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers {
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Asks the device for its current scan state and parses the reply the same way as the
        /// start and stop replies.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetScanStateAsync(CancellationToken cancellationToken)
        {
            // WaitAsync is called without cancellationToken, so a cancelled caller still waits for
            // the semaphore; the token only reaches the write and the timed read.
            await _semaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                // The read runs only after the write succeeds and is bounded by Timeout: a timeout
                // is reported as "Timeout", and a failed read is relabelled "Failed to control
                // bluetooth". A successful read is parsed, and any failure in the chain is
                // labelled "Failed to get response".
                return await Link.WriteAsync(BluetoothControlCommand.Create(BtScan.GetScanState), cancellationToken)
                           .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }),
                                                Timeout, "Timeout", cancellationToken)
                                            .ToResult("Failed to control bluetooth"))
                           .OnSuccess(response => GetBluetoothControlInfo(response))
                           .ToResult("Failed to get response")
                           .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // The release sits in finally so that an exception or cancellation inside the
                // chain cannot leave the semaphore held and block every later call.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same sequence as GetScanStateAsync, but it sends the start-scan command.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StartScanAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                return await Link.WriteAsync(BluetoothControlCommand.Create(BtScan.StartScan), cancellationToken)
                           .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }),
                                                Timeout, "Timeout", cancellationToken)
                                            .ToResult("Failed to control bluetooth"))
                           .OnSuccess(response => GetBluetoothControlInfo(response))
                           .ToResult("Failed to get response")
                           .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // Must stay in finally for the same reason as in GetScanStateAsync.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same sequence again, with the stop-scan command.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StopScanAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                return await Link.WriteAsync(BluetoothControlCommand.Create(BtScan.StopScan), cancellationToken)
                           .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }),
                                                Timeout, "Timeout", cancellationToken)
                                            .ToResult("Failed to control bluetooth"))
                           .OnSuccess(response => GetBluetoothControlInfo(response))
                           .ToResult("Failed to get response")
                           .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        
        /// <summary>
        /// The only command in this group that passes an argument, the fixed string "255", along
        /// with the command value.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                return await Link.WriteAsync(BluetoothControlCommand.Create(BtScan.EnableDiscoverable, "255"), cancellationToken)
                           .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }),
                                                Timeout, "Timeout", cancellationToken)
                                            .ToResult("Failed to control bluetooth"))
                           .OnSuccess(response => GetBluetoothControlInfo(response))
                           .ToResult("Failed to get response")
                           .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Builds its command from BtCtrl.GetDiscovered instead of a BtScan value, but still parses
        /// the reply through GetBluetoothControlInfo, so the result is a BluetoothControlInfo like
        /// the others.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetDiscoveredDevices(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
               return await Link.WriteAsync(BluetoothControlCommand.Create(BtCtrl.GetDiscovered), cancellationToken)
                           .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }),
                                                Timeout, "Timeout", cancellationToken)
                                            .ToResult("Failed to control bluetooth"))
                           .OnSuccess(response => GetBluetoothControlInfo(response))
                           .ToResult("Failed to get response")
                           .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // Releasing here lets the next queued caller use Link.
                _semaphore.Release();
            }
        }
    }
}
