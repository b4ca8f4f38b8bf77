/*
 * Runs the capture exchanges with the device over Link: streaming a log for a set time, starting
 * an acc capture, fetching its multi-packet report, and downloading a capture dump. Each method
 * takes _semaphore before using Link and releases it in finally, so these exchanges never overlap
 * one another. Commands are built by _commandFactory, written to Link, and their replies are read
 * back and handed to a parser that produces the typed Result. Failures come back as Result.Fail
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.AdvancedCommand;
using UI.Core.Helpers.Enums.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        public async Task<Result<StringBuilder>> CaptureLogAsync(CancellationToken cancellationToken, TimeSpan logCaptureTimeout)
        {
            // The wait takes no token, so a caller blocked here cannot be cancelled until the
            // current holder releases.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var readStringBuilder = new StringBuilder();

                var enabled = await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);
                if (enabled.IsFailure)
                    return Result.Fail<StringBuilder>(enabled.Error);

                // The linked source stops the loop at whichever comes first: caller cancellation
                // or logCaptureTimeout elapsing.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    cts.CancelAfter(logCaptureTimeout);

                    while (!cts.IsCancellationRequested)
                    {
                        // Each read waits up to Timeout for text ending in a carriage return; a
                        // failed or timed-out read is skipped with continue, so a quiet device
                        // does not end the capture and only cts does.
                        var tempReadResult = await ResultTimeoutExtension
                            .ExecuteWithTimeout<Response>(
                                ct => Link.ReadAsync(ct, new[] { AsciiCharacter.CarriageReturn }),
                                Timeout,
                                "Timeout",
                                cts.Token)
                            .ToResult("Got nothing")
                            .ConfigureAwait(false);

                        if (!tempReadResult.IsSuccess)
                            continue;

                        readStringBuilder.Append(tempReadResult.Value.Text);
                    }
                }

                // No token is passed, so the disable command is still sent when the loop ended
                // because the caller cancelled.
                var disabled = await Link.WriteAsync(DisableLogCommand.Default).ConfigureAwait(false);

                return disabled.IsFailure ? Result.Fail<StringBuilder>(disabled.Error) : Result.Ok(readStringBuilder);
            }
            finally
            {
                // Releasing in finally frees the link on early failure returns and on exceptions
                // alike.
                _semaphore.Release();
            }
        }

        public async Task<Result> StartAccAsync(CancellationToken cancellationToken, int accCaptureTime)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // accCaptureTime is cast to a single byte, so only its low 8 bits are sent, e.g.
                // 300 is sent as 44.
                var result = await _commandFactory.CreateCommand(CommandId.StartAcc, new[] { (byte)accCaptureTime })
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command => Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
                    .ConfigureAwait(false);

                if (result.IsFailure)
                    return result;

                // Only a successful exchange reaches the parser, which turns the raw response into
                // the final result.
                return new StartAccResponseParser(result.Value).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<List<AccResult>>> GetAccReportAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = _commandFactory.CreateCommand(CommandId.GetAccReport, 0)
                    .ToResult("Invalid command");

                // The first reply must be an AccReport response; it is turned into the number of
                // further packets the device will send.
                var responsesCount = await Link.WriteAsync(command.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(command.Value, ResponseId.AccReport, cancellationToken))
                    .OnSuccess(response => response.ToAdditionalResponsesCount(ResponseId.Ack))
                    .ConfigureAwait(false);

                if (responsesCount.IsFailure)
                    return Result.Fail<List<AccResult>>(responsesCount.Error);

                Log.DebugFormat("Expected packets: {0}", responsesCount.Value);

                var responses = new List<AdvancedResponse>();

                // Exactly that many packets are read in order; a count of zero gives the parser an
                // empty list, and any failed read abandons the whole report.
                for (int i = 0; i < responsesCount.Value; i++)
                {
                    var read = await AdvancedReadInternal(command.Value, cancellationToken).OnSuccess(response => responses.Add(response)).ConfigureAwait(false);
                    if (read.IsFailure)
                        return Result.Fail<List<AccResult>>(read.Error);
                }

                return new AccResultParser(responses).GetValue();

            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<FileDumpStructure>> GetCaptureDump(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The request is a download-file operation whose Download parameter is a one-byte
                // value, serialized by ToBytes into the command payload.
                var fileDump = new FileManagement(FileManagementCommand.DownloadFile,
                    new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create(1)));

                var command = _commandFactory.CreateCommand(CommandId.FileManagement, fileDump.ToBytes())
                    .ToResult("Invalid command");

                var responses = await GetAdditionalResponses(command.Value, ResponseId.Ack, cancellationToken)
                    .ConfigureAwait(false);

                if (responses.IsFailure)
                    return Result.Fail<FileDumpStructure>(responses.Error);

                // All collected responses go to the parser together, which assembles them into one
                // FileDumpStructure.
                return new CaptureDumpParser(responses.Value).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
