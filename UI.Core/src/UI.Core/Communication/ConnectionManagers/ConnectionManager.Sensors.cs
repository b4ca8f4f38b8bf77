/*
 * Sends sensor and configuration commands to the connected device and hands back either the raw
 * reply or only success. Each method waits on the shared _semaphore, builds a command with
 * _commandFactory, writes it through Link and, except for SetSensorConfigurationAsync, reads the
 * reply with AdvancedReadInternal. The methods chain these steps as Result values, so a failure at
 * any step skips the rest and comes back as a failed Result. The semaphore is held across both the
 * write and the read, so calls that take it run their exchanges one at a time.
 */
using Microsoft.Runtime.CompilerServices;
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;

using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;


namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Returns the payload of the device's reply to an ID-list request, or the first failure
        /// among command creation, write and read.
        /// </summary>
        public async Task<Result<byte[]>> RequestFuelSensorIdListAsync(SensorType sensorType, CancellationToken cancellationToken)
        {
            // Waiting happens before the try, so a wait cancelled by the token throws without
            // calling Release on a semaphore that was never acquired.
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // Only SensorType.Lls selects the fuel ID request; every other sensor type falls
                // through to the Dallas temperature ID request.
                var commandId = sensorType == SensorType.Lls
                    ? AdvancedCommand.CommandId.RequestLlsFuelIds
                    : AdvancedCommand.CommandId.RequestDallasTemperatureIds;

                // AdvancedReadInternal runs only if the write succeeded, so a failed write never
                // waits for a reply.
                var inSensorResult = await _commandFactory
                    .CreateCommand(commandId)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(async command =>
                        await Link.WriteAsync(command: command,
                            token: cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
                    .ConfigureAwait(false);

                // On success only the payload bytes are returned; on failure the error text is
                // carried into a failed Result of byte[].
                return inSensorResult.IsSuccess
                    ? Result.Ok(inSensorResult.Value.PayloadBytes)
                    : Result.Fail<byte[]>(inSensorResult.Error);
            }
            finally
            {
                // Released in finally so an exception from the factory, write or read cannot leave
                // the semaphore held.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the whole parsed reply, not just its payload, so callers can read any field of
        /// the response.
        /// </summary>
        public async Task<Result<AdvancedResponse>> RequestSensorConfigurationAsync(AdvancedCommand.CommandId commandId,
           byte[] payloadBytes, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await _commandFactory
                    .CreateCommand(commandId, payloadBytes)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(async command =>
                        await Link.WriteAsync(command: command,
                            token: cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Writes the command and reports only the outcome of the write; no reply is read.
        /// </summary>
        public async Task<Result> SetSensorConfigurationAsync(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await _commandFactory
                    .CreateCommand(commandId, payloadBytes)
                    .ToTaskResult("InvalidCommand")
                    .OnSuccess(async command => await Link.WriteAsync(command, cancellationToken))
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reads the reply after writing but returns only success or failure, discarding the
        /// response itself.
        /// </summary>
        public async Task<Result> SetConfigurationAsync(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await _commandFactory
                    .CreateCommand(commandId, payloadBytes)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(async command =>
                        await Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Same write-then-read exchange as the overload above, for commands that take no payload.
        /// </summary>
        public async Task<Result> SetConfigurationAsync(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await _commandFactory
                    .CreateCommand(commandId)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(async command =>
                        await Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
