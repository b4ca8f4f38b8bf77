/*
 * Sends configuration, SIM PIN, keyword and logging commands over the shared link. Each one is a
 * single request and reply exchange held under the class's semaphore, so no two exchanges
 * interleave on the wire. Every method writes a command, then reads a reply within Timeout (up to
 * a carriage return in most cases) and parses it into a Result. A failure at any step
 * short-circuits the chain and comes back as a failed Result carrying a message. Storing
 * configuration first pushes parameters in chunks, confirming each chunk, and only then issues the
 * save command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;
using UI.Core.Conventions;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Writes every entry as a parameter, then asks the device to persist them. It returns the
        /// first failure it meets, so if an early chunk fails, nothing is saved.
        /// </summary>
        public async Task<Result> WriteStoreConfigurationAsync(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken)
        {
            // The wait takes no token, so the cancellation token only applies once the exchange
            // itself starts.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Create may split the entries into several commands, and each one is sent and
                // confirmed before the next.
                var chunks = SetParametersCommand.Create(
                    propertyEntries.Select(x => new SetParameter(x.Key, x.Value)));
                foreach (var command in chunks)
                {
                    // The reply reports how many parameters were accepted, and that count must
                    // equal the chunk's own count; for example, a chunk of 3 answered with 2 fails
                    // with "SETPARAM_RESULT does not match".
                    var result = await Link.WriteAsync(command, cancellationToken)
                       .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Failed to get response"))
                       .OnSuccess(response => GetParameterCount(response))
                       .Ensure(paramCount => paramCount == command.ParameterCount, "SETPARAM_RESULT does not match")
                       .ConfigureAwait(false);

                    // Returning here skips the remaining chunks and the save command.
                    if (result.IsFailure) return result;
                }

                // The save counts as done only when the reply value is exactly 1; any other value
                // fails with "Save command failed".
                return await Link.WriteAsync(new StoreConfigurationCommand(), cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Failed to get response"))
                    .OnSuccess(response => GetStoreConfigurationValue(response))
                    .Ensure(value => value == 1, "Save command failed")
                    .ConfigureAwait(false);
            }
            finally
            {
                // The release sits in finally, so a failed, cancelled or throwing exchange still
                // frees the link for the next caller.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends the PIN operation with both PINs and parses the reply into SimOperationInfo. A
        /// read failure reports "Failed set simpin", and the final conversion uses "Failed to get
        /// response".
        /// </summary>
        public async Task<Result<SimOperationInfo>> WriteSimOperationAsync(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var command = new SimPinOperationCommand(operationCode, currentPin, newPin);
                    return await Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension
                            .ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Failed set simpin"))
                        .OnSuccess(response => GetSimOperationInfo(response))
                        .ToResult("Failed to get response")
                        .ConfigureAwait(false);     
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Follows the same exchange as the SIM PIN call, sending the keyword with its repetition
        /// and parsing the reply into KeywordInfo.
        /// </summary>
        public async Task<Result<KeywordInfo>> WriteSetKeywordAsync(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new SetKeywordCommand(keyword, keywordRepeat);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension
                        .ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Failed to set keyword"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Submits a single keyword and returns the KeywordInfo parsed from the device's reply.
        /// </summary>
        public async Task<Result<KeywordInfo>> EnterKeywordAsync(string keyword, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new EnterKeywordCommand(keyword);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken).ToResult("Failed enter keyword"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> GetKeywordStatusAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The query itself is done by GetKeywordStatusInternal, and this wrapper only adds
                // the semaphore around it.
                return await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result> DisableLogAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // A failed write returns at once, before any read is attempted.
                Result written = await Link.WriteAsync(DisableLogCommand.Default, cancellationToken).ConfigureAwait(false);
                if (written.IsFailure)
                    return written;

                // The read passes null instead of a carriage-return terminator. A timeout or
                // missing reply becomes "Not connected", with Log handed to ToResult.
                return await ResultTimeoutExtension
                   .ExecuteWithTimeout(token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken).ToResult("Not connected", Log)
                   .OnSuccess(() => Link.Close())
                   .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
