/*
 * Handles file transfer over the connection's link: sending numbered data packets, requesting a
 * file download and collecting its chunks, reporting a download's outcome, and deleting a file.
 * ReadDownloadDataChunks, DownloadFileControl and SendDeleteFileCommand hold the shared _semaphore
 * while they use the link. SendDataPacket and GetDownloadItem do not take it themselves, and
 * ReadDownloadDataChunks calls GetDownloadItem while already holding it. Steps are chained with
 * OnSuccess, so the first failing Result is returned and later steps are skipped.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using log4net;
using Microsoft.Runtime.CompilerServices;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.FileManagement;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Builds the payload as the packet number's BitConverter bytes followed by the data. For
        /// example, packet 2 with 3 data bytes gives a 7-byte array whose first four bytes are 02
        /// 00 00 00 on a little-endian machine.
        /// </summary>
        public async Task<Result<FileDataAckNackInfo>> SendDataPacket(int currentPacket, byte[] data, bool expectingAck, CancellationToken cancellationToken)
        {
            byte[] currentPacketByteArray = BitConverter.GetBytes(currentPacket);
            byte[] arrayToSend = new byte[currentPacketByteArray.Length + data.Length];
            Buffer.BlockCopy(currentPacketByteArray, 0, arrayToSend, 0, currentPacketByteArray.Length);
            Buffer.BlockCopy(data, 0, arrayToSend, currentPacketByteArray.Length, data.Length);

            // With an ack expected, one reply is read and parsed into FileDataAckNackInfo. Without
            // one, the packet is only written and nothing is read.
            if (expectingAck)
            {
                return await ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.FileDataPacket,
                        arrayToSend, cancellationToken)
                    .OnSuccess(advancedResponse =>
                        new FileDataAckNackPacketParser(advancedResponse).GetValue()).ConfigureAwait(false);
            }
            else
            {
                var writeResult = await ExecuteAdvancedCommandWithoutReading(AdvancedCommand.CommandId.FileDataPacket,
                    arrayToSend, cancellationToken).ConfigureAwait(false);

                // The zeroed info carries no reply data; it only shows that the write succeeded.
                return writeResult.IsSuccess
                    ? Result.Ok(new FileDataAckNackInfo(0, 0))
                    : Result.Fail<FileDataAckNackInfo>(writeResult.Error);
            }
        }

        public async Task<Result<DownloadItem>> GetDownloadItem(Commands.AdvancedCommands.AdvancedCommand downloadCommand, 
            CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses)
        {
            // In the plain case, the command is written and a single FileManagementRequestResponse
            // is read and parsed.
            if (!shouldReceiveAdditionalResponses)
            {
                return await Link.WriteAsync(downloadCommand, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(downloadCommand, AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken))
                    .OnSuccess(response => new FileDownloadAckParser(response).GetValue())
                    .ConfigureAwait(false);
            }

            // Otherwise GetAdditionalResponses gathers the replies to the command.
            var additionalResponsesResult =
                await GetAdditionalResponses(downloadCommand,
                    AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken).ConfigureAwait(false);

            if (additionalResponsesResult.IsFailure)
                return Result.Fail<DownloadItem>(additionalResponsesResult.Error);

            var additionalResponses = additionalResponsesResult.Value;

            // Exactly one reply is accepted. A null list, an empty list or two replies all give a
            // failure instead of a DownloadItem.
            if (additionalResponses == null || additionalResponses.Count != 1)
                return Result.Fail<DownloadItem>(
                    "Additional responses to download command are either null or there are more of those than exepcted");

            return new FileDownloadAckParser(additionalResponses[0]).GetValue();
        }

        public async Task<Result<DownloadItem>> ReadDownloadDataChunks(string filePath, CancellationToken cancellationToken,
            bool shouldReceiveAdditionalResponses)
        {
            // The semaphore is taken before the try so that the finally only releases what was
            // acquired. The wait has no cancellation token, so it cannot be cancelled.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            FileManagement downloadCommand = new FileManagement(FileManagementCommand.DownloadFile,
                    new FileManagementParameter(FileManagementRequestParameter.RequestingPath,
                        FileManagementParameterValue<string>.Create(filePath)));

            try
            {
                // A null command from the factory becomes the "Invalid command" failure.
                var result = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagementRequest,
                        downloadCommand.ToBytes(), 0)
                    .ToResult("Invalid command");
                if (result.IsFailure)
                {
                    return Result.Fail<DownloadItem>(result.Error);
                }

                var downloadRequestResult = await GetDownloadItem(result.Value, cancellationToken,
                        shouldReceiveAdditionalResponses)
                    .ConfigureAwait(false);

                if (downloadRequestResult.IsFailure)
                {
                    return Result.Fail<DownloadItem>(downloadRequestResult.Error);
                }

                var downloadRequest = downloadRequestResult.Value;
                Log.Info(string.Format("Waiting for {0} chunks", downloadRequest.ExpectedChunkCount));
                
                // Reads exactly ExpectedChunkCount chunks in order. A chunk whose read or parse
                // fails is skipped without ending the loop, so the returned item can hold fewer
                // chunks than expected.
                for (var i = 0; i < downloadRequest.ExpectedChunkCount; i++)
                {
                    // Cancellation is checked before each chunk. The chunks already collected are
                    // dropped and a failure is returned.
                    if (cancellationToken.IsCancellationRequested)
                        return Result.Fail<DownloadItem>("Capture dump canceled");
                    
                    // Progress is 1-based: with 5 expected chunks the events carry 1/5 through
                    // 5/5. The count is cast to int for the event.
                    Messenger.Instance.Send(new CaptureChunkEventArgs(i+1, (int) downloadRequest.ExpectedChunkCount));

                    Log.DebugFormat("Reading chunk: {0}", i);

                    // Each chunk is read as a FileDataPacket response to the original download
                    // command; no new request is written per chunk.
                    var downloadChunkResult = await AdvancedReadInternal(result.Value,
                            AdvancedCommand.ResponseId.FileDataPacket, cancellationToken)
                        .OnSuccess(response => new FileDownloadChunkParser(response).GetValue()).ConfigureAwait(false);

                    if (downloadChunkResult.IsSuccess)
                    {
                        downloadRequest.AddChunk(downloadChunkResult.Value);
                    }
                }

                return Result.Ok(downloadRequest);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result> DownloadFileControl(bool isSuccess, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Sends a one-byte payload, 0x00 when the download succeeded and 0x03 otherwise.
                // It is a write only, and no reply is read.
                return await _commandFactory.CreateCommand(AdvancedCommand.CommandId.GetDownloadFile,
                        new byte[] {(byte) (isSuccess ? 0x00 : 0x03)}, 0)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command => Link.WriteAsync(command, cancellationToken))
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result> SendDeleteFileCommand(string path, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            FileManagement deleteCommand;

            try
            {
                deleteCommand = new FileManagement(FileManagementCommand.DeleteFile,
                    new FileManagementParameter(FileManagementRequestParameter.RequestingPath,
                        FileManagementParameterValue<string>.Create(path)));

                // The delete request uses the same FileManagementRequest command id as the
                // download request, with the path given as the requesting-path parameter.
                var result = _commandFactory.CreateCommand(AdvancedCommand.CommandId.FileManagementRequest,
                        deleteCommand.ToBytes(), 0)
                    .ToResult("Invalid command");

                if (result.IsFailure)
                {
                    return Result.Fail(result.Error);
                }

                // Writes the delete request, then reads one FileManagementRequestResponse, only if
                // the write succeeded.
                var deleteResult = await Link.WriteAsync(result.Value, cancellationToken).OnSuccess(() => AdvancedReadInternal(result.Value,
                        AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken))
                    .ConfigureAwait(false);

                // A failed write or read is returned as is. Otherwise the parsed delete
                // acknowledgement decides the result.
                return deleteResult.IsFailure ? deleteResult : new FileDeleteAckParser(deleteResult.Value).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
