/*
 * Sends Bluetooth control and pairing commands over the serial link and turns each reply into a
 * BluetoothControlInfo. Every method runs the same exchange: take the shared _semaphore, write one
 * BluetoothControlCommand, read a reply under the Timeout limit, parse it with
 * GetBluetoothControlInfo, and release the semaphore in a finally block. The semaphore keeps these
 * request-reply pairs from interleaving with any other code that holds the same semaphore.
 * Starting pairing by address, polling its status and entering a PIN are separate calls, and
 * nothing here enforces an order between them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        #region Bluetooth

        /// <summary>
        /// The Result chain stops at the first failing stage: the read runs only after a successful
        /// write, and parsing runs only after a successful read. That failure becomes the returned
        /// Result.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetPairedDevicesAsync(CancellationToken cancellationToken)
        {
            // The semaphore is held across both the write and the read, so another exchange cannot
            // slip its bytes in between this command and its reply.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = BluetoothControlCommand.Create(BtCtrl.GetPaired);
                // The read is given carriage return as its only delimiter and is bounded by
                // Timeout. The caller's token reaches both the write and the timed read.
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                // Releasing in finally frees the semaphore even when a step throws. Without it,
                // every later caller would wait forever.
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> StartPairingAsync(string address, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The address goes into the command unchanged; it is not validated here.
                var command = BluetoothControlCommand.Create(BtPair.StartPairingByAddress, address);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> GetPairingStatusAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Same exchange as the other methods, with the pairing-status command and no
                // argument.
                var command = BluetoothControlCommand.Create(BtPair.GetPairingStatus);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }

        }

        public async Task<Result<BluetoothControlInfo>> EnterPinAsync(string pin, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The pin string goes into the command as given, with no length or format check
                // here.
                var command = BluetoothControlCommand.Create(BtPair.EnterPin, pin);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> ClearPairedDevicesAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The reply to the clear command is parsed into BluetoothControlInfo the same way
                // as the query replies.
                var command = BluetoothControlCommand.Create(BtCtrl.ClearAllPaired);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                // Same release rule as the other methods: it must run on every exit path.
                _semaphore.Release();
            }
        }

        #endregion
    }
}
