/*
 * Sends file-management and reboot requests to the device over Link and turns the replies into
 * Result values. Each public method takes _semaphore before it touches Link and releases it in
 * finally, so these exchanges run one at a time. ReadExtendedResponse takes no lock itself.
 * Requests are built by _commandFactory, written to Link, read back through AdvancedReadInternal
 * and parsed, and the first failing step ends the OnSuccess chain with its error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using Enums = UI.Core.Helpers.Enums;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        public async Task<Result> DeleteRemoveFile(string path, CancellationToken cancellationToken)
        {
            // The semaphore is held across both the write and the read, so another call cannot
            // send its request between this request and its reply.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var parameters = new FileManagement(
                    Enums.FileManagement.FileManagementCommand.RemoveFile,
                    new FileManagementParameter(Enums.FileManagement.FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(path)));

                var deleteCommand = _commandFactory
                    .CreateCommand(Enums.AdvancedCommand.CommandId.FileManage, parameters.ToBytes(), 0)
                    .ToResult("InvalidCommand");
                // When no command was built, the failure is returned before anything is written.
                if (deleteCommand.IsFailure)
                    return deleteCommand;

                Log.Info("Parsing ACK to delete request");
                var result = await Link.WriteAsync(deleteCommand.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(deleteCommand.Value, cancellationToken))
                    .OnSuccess(response =>
                    {
                        return new FileDeleteAckParser(response).GetValue();
                    })
                    .ConfigureAwait(false);

                // The parsed acknowledgement value is discarded, and only success or its error
                // reaches the caller.
                if (result.IsFailure)
                    return result;

                return Result.Ok();
            }
            finally
            {
                // The release sits in finally so that a thrown exception or an early return cannot
                // leave the semaphore held and block every later call.
                _semaphore.Release();
            }
        }

        public async Task<Result<DownloadChunk>> RepeatLastChunk(int missingChunk, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                Log.DebugFormat("Repeating chunk: {0}", missingChunk);
                // Byte 0 is the constant 2 and bytes 1 to 4 hold the chunk number, so chunk 7
                // becomes 2 followed by EndianBitConverter's four bytes for 7.
                var args = new byte[5];
                args[0] = 2;
                Buffer.BlockCopy(EndianBitConverter.GetBytes(missingChunk), 0, args, 1, 4);
                // The reply is read expecting the FileData response id and is then parsed into a
                // DownloadChunk.
                return await _commandFactory.CreateCommand(Enums.AdvancedCommand.CommandId.FileRepeat, args, 30000)
                                            .ToTaskResult("Invalid command")
                                            .OnSuccess(command => Link.WriteAsync(command, cancellationToken)
                                                .OnSuccess(() => AdvancedReadInternal(command, Enums.AdvancedCommand.ResponseId.FileData, cancellationToken)
                                                    .OnSuccess(response => new FileDownloadChunkParser(response).GetValue())))
                                            .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// After the command is written, the first reply gives the number of further packets, and
        /// exactly that many more are then read.
        /// </summary>
        private async Task<Result<List<AdvancedResponse>>> ReadExtendedResponse(AdvancedCommand command, Enums.AdvancedCommand.ResponseId expectedResponseId, CancellationToken cancellationToken)
        {
            var result = await Link
                .WriteAsync(command, cancellationToken)
                .OnSuccess(() => AdvancedReadInternal(command, expectedResponseId, cancellationToken).OnSuccess(x => x.ToAdditionalResponsesCount(expectedResponseId)))
                .ConfigureAwait(false);

            if (result.IsFailure)
                return Result.Fail<List<AdvancedResponse>>(result.Error);

            var count = result.Value;
            // A count of 0 skips the loop and returns an empty list.
            var responses = new List<AdvancedResponse>(count);
            Log.DebugFormat("Expected packets: {0}", count);
            for (var i = 0; i < count; i++)
            {
                // Each follow-up read uses no expected id, and one failed read discards the
                // packets already collected.
                var response = await AdvancedReadInternal(command, cancellationToken).ConfigureAwait(false);
                if (response.IsFailure)
                    return Result.Fail<List<AdvancedResponse>>(response.Error);

                responses.Add(response.Value);
            }

            return Result.Ok(responses);
        }

        public async Task<Result> RebootDevice(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Nothing is read back, so success only means the reset bytes were written.
                return await Link.WriteAsync(RebootCommand.Default, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
