/*
 * Runs two exclusive request-response exchanges with the device over Link: resetting to defaults
 * then saving the configuration, and unlocking with a code. Each method holds _semaphore for the
 * whole exchange, so other operations sharing it cannot interleave writes and reads on the link.
 * Steps are chained as Results, so the first failing step's error is returned and the later steps
 * are skipped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        public async Task<Result> ResetToDefault(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var resetToDefInstance = ResetToDefaultCommand.Default;
                var storeCfgInstance = new StoreConfigurationCommand();

                // The reset counts as done only when the reply line, read up to a carriage return
                // within Timeout, is exactly "<DEFAULT_CFG_END>\r". Only then is the store command
                // sent, and its reply must parse to 1.
                return await Link
                    .WriteAsync(resetToDefInstance, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Failed reset to default"))
                    .Ensure(response => string.Equals(response.Text, "<DEFAULT_CFG_END>\r", StringComparison.Ordinal), "Reset failed")
                    .OnSuccess(response => Link.WriteAsync(storeCfgInstance, cancellationToken))
                    .OnSuccess(() => Link.ReadAsync(cancellationToken, new[] { AsciiCharacter.CarriageReturn }).ToResult("Failed get responce"))
                    .OnSuccess(response => GetStoreConfigurationValue(response))
                    .Ensure(value => value == 1, "Save command failed")
                    .ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so that a failed or throwing step still lets waiting callers
                // proceed.
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> Unlock(string code, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new UnlockCommand(code);
                // The reply line, read within Timeout, is turned into KeywordInfo by
                // GetKeywordInfo.
                return await Link
                    .WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Timeout, failed get responce from reader"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);

            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
