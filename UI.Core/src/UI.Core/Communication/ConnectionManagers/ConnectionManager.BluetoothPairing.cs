using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Interfaces;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        #region Bluetooth

        public async Task<Result<BluetoothControlInfo>> GetPairedDevicesAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = BluetoothControlCommand.Create(BtCtrl.GetPaired);
                var result = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> StartPairingAsync(string address, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = BluetoothControlCommand.Create(BtPair.StartPairingByAddress, address);
                var result = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
                return result;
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
                var command = BluetoothControlCommand.Create(BtPair.GetPairingStatus);
                var result = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
                return result;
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
                var command = BluetoothControlCommand.Create(BtPair.EnterPin, pin);
                var result = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
                return result;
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
                var command = BluetoothControlCommand.Create(BtCtrl.ClearAllPaired);
                var result = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess(response => GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion
    }
}
