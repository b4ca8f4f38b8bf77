/*
 * Implements the connection manager's device operations: probing a target for device info, and
 * reading, writing and disconnecting over the shared Link. GetDeviceInfo opens and closes its own
 * link and refuses to run if a link already exists. The other operations wait on _semaphore around
 * their exchange, and GetLock hands that same semaphore out through LinkGuard. Each operation
 * chains Result-returning steps with OnSuccess, so the first failure skips the remaining steps,
 * and every response read is bounded by Timeout.
 */
#region Usings

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;

using log4net;
using SerialPortWrapper;
using UI.Core.Helpers;

#endregion

namespace UI.Core.Communication.ConnectionManagers {
    public sealed partial class ConnectionManager : IConnectionManager {

        public async Task<Result<DeviceInfo>> GetDeviceInfo(string target, CancellationToken cancellationToken = default) {
            // A link that already exists belongs to another session, so probing must not reuse or
            // close it.
            if (Link.LinkCreated) {
                return Result.Fail<DeviceInfo>($"Tried to get info from {target}, but link is already busy");
            }
            Log.DebugFormat("Connecting to {0}", target);
            // Logging is disabled first and its acknowledgement is read and discarded, so that
            // GetDeviceInfoInternal reads only its own response.
            Result<DeviceInfo> result = await Link.OpenAsync(target, cancellationToken)
                .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
                .OnSuccess(() =>
                    ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken)
                        .ToResult("Not connected", Log))
                .OnSuccess(_ => GetDeviceInfoInternal(cancellationToken))
                .ConfigureAwait(false);
            // Logging is re-enabled only when the whole chain succeeded, which means the disable
            // was acknowledged.
            if (result.IsSuccess) {
                await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);
            }
            // Close is reached on both success and failure results, so the link is released for
            // the next probe.
            Link.Close();
            Log.DebugFormat("Finished with {0}", target);
            return result;
        }

        public async Task<LinkGuard> GetLock(CancellationToken cancellationToken = default) {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            // The acquired semaphore is passed to LinkGuard and is not released here.
            return new LinkGuard(_semaphore, Link);
        }

        public async Task<Result> Disconnect(CancellationToken cancellationToken = default) {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                // OnBoth closes the link whether the disconnect write succeeded or failed, and the
                // write's result is still returned.
                return await Link.WriteAsync(DisconnectCommand.Default, cancellationToken)
                    .OnBoth(_ => Link.Close()).ConfigureAwait(false);
            }
            finally {
                _semaphore.Release();
            }
        }

        public async Task<Result<List<ResponseValue>>> ReadProperties(CancellationToken cancellationToken = default) {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                Result<List<ResponseValue>> result = default;
                bool success = false;
                byte tryCount = 0;
                // This makes at most two attempts. The first failure leaves tryCount at 0, so it
                // is raised to 1 and the loop waits one second. A second failure then meets
                // tryCount >= 1 and breaks, returning that last failed result.
                do {
                    result = await Link.WriteAsync(ReadConfigurationCommand.Default, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 23, 28, 20, 0, 13 }), Timeout, "Read configuration timeout", cancellationToken)
                            .ToResult("Failed read configuration"))
                        .OnSuccess(response => ParseConfigurationResponse(response).ToResult("Failed to get parameters"))
                        .ConfigureAwait(false);
                    if (result.IsSuccess) {
                        success = true;
                        break;
                    }
                    if (tryCount >= 1) {
                        break;
                    }
                    tryCount++;
                    await TaskEx.Delay(1000, cancellationToken).ConfigureAwait(false);
                } while (!success);
                return result;
            }
            finally {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// GetSubCommands splits the entries into several commands. Each command is sent and its
        /// reply is parsed before the next one is sent.
        /// </summary>
        public async Task<Result> WriteProperties(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken = default) {
            await _semaphore.WaitAsync();
            try {
                foreach (SetParametersCommand command in GetSubCommands(propertyEntries)) {
                    Result written = await Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Failed to get response", cancellationToken).ToResult("Failed to get response"))
                        .OnSuccess(result => ParseSetPropertiesResponse(command, result))
                        .ConfigureAwait(false);
                    // The first failed sub-command returns at once, so FinishParameterSetCommand
                    // is not sent for a partial write.
                    if (written.IsFailure) {
                        return written;
                    }
                }
                // The finish command is sent only after every sub-command has been accepted, and
                // its reply is read but not parsed.
                return await Link.WriteAsync(FinishParameterSetCommand.Default, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Parameter write failed", cancellationToken).ToResult("Parameter write failed")).ConfigureAwait(false);
            }
            finally {
                _semaphore.Release();
            }
        }
    }
}
