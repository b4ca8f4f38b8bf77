/*
 * Keyword operations on the connection manager each take the shared `_semaphore`, so only one
 * exchange uses `Link` at a time, and release it in a `finally` block. A command is written, then
 * a reply is read, and the steps are chained through `Result` and `OnSuccess` so the first failure
 * skips the rest. Status and unlock-code requests can wrap the exchange in a disable-log /
 * enable-log pair on a link opened for `target`.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Interfaces;
using KeywordCommands = UI.Core.Communication.Commands.KeywordCommands;
using SerialPortWrapper;
using UI.Core.Device;
using log4net;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken, bool disableLog, string target)
        {
            // The wait is not given `cancellationToken`, so cancellation only takes effect once
            // the lock is held.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Only in this branch is the link opened for `target`; without `disableLog`,
                // `GetKeywordStatusInternal` runs on the link as it already stands.
                if (disableLog)
                {
                    var disableLogResult = await Link.OpenAsync(target, cancellationToken)
                        .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
                        .OnSuccess(() =>
                        {
                            return Link.ReadAsync(cancellationToken).ToResult("Failed to disable log");
                        })
                        .ConfigureAwait(false);

                    if (disableLogResult.IsFailure)
                        return Result.Fail<KeywordInfo>("Failed to disable log");
                }

                var result = await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);

                // Logging is turned back on whether or not the status query succeeded, and the
                // outcome of this write and read is not checked, so `result` is returned
                // unchanged.
                if (disableLog)
                    await Link.WriteAsync(EnableLogCommand.Default, cancellationToken)
                        .OnSuccess(() => Link.ReadAsync(cancellationToken))
                        .ConfigureAwait(false);

                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> EnterKeyword(CancellationToken cancellationToken, bool disableLog)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The reply is read up to a carriage return under `Timeout`, then parsed by
                // `GetKeywordInfo`; a failed write, a timeout or a failed parse ends up as a
                // failed `Result`.
                return await Link.WriteAsync(KeywordCommands.RemoveKeywordCommand.Default, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to get keyword status"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<string>> GetUnlockCode(CancellationToken cancellationToken, bool disableLog, string target)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Logging is disabled here whatever `disableLog` is, and the acknowledgement must
                // arrive within `Timeout`.
                var disableLogResult = await Link.OpenAsync(target, cancellationToken)
                    .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken)
                        .ToResult("Not connected", Log))
                    .ConfigureAwait(false);

                if (disableLogResult.IsFailure)
                {
                    // The link opened above is closed before returning, so a failed attempt does
                    // not leave it open.
                    Link.Close();
                    return Result.Fail<string>("Failed to disable log");
                }

                var unlockCodeCommand = KeywordCommands.GetKeywordUnlockCommand.Default;
                var result = await Link.WriteAsync(unlockCodeCommand, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to get unlock code"))
                    .ConfigureAwait(false);

                // Logging is re-enabled even when the unlock request failed; the link is closed
                // only if this write succeeds.
                await Link.WriteAsync(EnableLogCommand.Default, cancellationToken)
                    .OnSuccess(() => Link.Close())
                    .ConfigureAwait(false);

                if (result.IsFailure)
                    return Result.Fail<string>(result.Error);

                if (!result.Value.Text.StartsWith("<UNLCKCODE>"))
                    return Result.Fail<string>("Invalid response");

                // For example, a reply of "<UNLCKCODE>:1234\r" has its prefix and colon removed
                // and the trailing carriage return trimmed, giving "1234".
                return Result.Ok(result.Value.Text.Replace("<UNLCKCODE>:", string.Empty).TrimEnd('\r'));
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
