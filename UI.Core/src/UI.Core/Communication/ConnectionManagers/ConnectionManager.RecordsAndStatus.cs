/*
 * Runs two device exchanges over the shared Link, each holding _semaphore from start to end so
 * their commands and responses do not interleave with other users of that semaphore.
 * ReadRecordsAsync asks for the record count, writes an IMEI header to a file, and then loops.
 * Each pass requests records, skips progress packets, writes the record payload and confirms it,
 * and it broadcasts transmission states through the messenger as it goes.
 * ReadFirmwareOperationUpAsync sends one command and reads an acknowledgement that gives how many
 * more responses follow. It then gathers the values parsed from each of those responses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Interfaces;
using Jalterex.Firmware;
using log4net;
using System.IO;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Writers;
using UI.Core.EventMessenger;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
	/// <summary>
	/// Firmware related actions.
	/// Uses single port to communicate with device
	/// </summary>
	public sealed partial class ConnectionManager : IConnectionManager
	{
		#region Public Methods

		/// <summary>
		/// Reads records
		/// </summary>
		/// <param name="imei">Imei</param>
		/// <param name="fileInfo">Exptect file</param>
		/// <param name="cancellationToken">Cancellation</param>
		/// <returns>Empty result</returns>
		/// <remarks>Must be run in task</remarks>
		public async Task<Result> ReadRecordsAsync(string imei, FileInfo fileInfo, CancellationToken cancellationToken)
		{
			Log.Debug("[Reading records] Start");

			// The semaphore is taken before the try block, so the finally block releases it only
			// after it was really acquired.
			await _semaphore.WaitAsync().ConfigureAwait(false);

			RecordsFileWriter fileWriter = null;

			try
			{
				Messenger.Instance.Send<TransmissionEventArgs>(new TransmissionEventArgs(TransmissionState.Open, 0));
				long totalRecordCount = 0;

				var recordCountResult = await _commandFactory.CreateCommand(AdvancedCommand.CommandId.GetReacordCount)
					.ToTaskResult("Invalid command")
					.OnSuccess(command => Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
					.ConfigureAwait(false);

				if (recordCountResult.IsFailure) 
				{
					Log.ErrorFormat("Failed to read records. Error: {0}", recordCountResult.Error);
					return Result.Fail(recordCountResult.Error);
				}

				// The count is the first four payload bytes read as an unsigned 32-bit value, and
				// a shorter payload counts as zero. A zero count fails here, and the finally block
				// still sends Close, but no file exists yet to save.
				totalRecordCount = recordCountResult.Value.PayloadLength >= 4 ? EndianBitConverter.ToUInt32(recordCountResult.Value.PayloadBytes, 0) : 0;
				Log.DebugFormat("--> Total records available {0}", totalRecordCount);

				if (totalRecordCount == 0) 
				{
					return Result.Fail("There are no records");
				}

				Messenger.Instance.Send<TransmissionEventArgs>(new TransmissionEventArgs(TransmissionState.Transmit, (int)totalRecordCount));
				// Header layout is a 2-byte length followed by the ASCII IMEI bytes; for example,
				// a 15-character IMEI gives a 17-byte header whose first two bytes encode 15.
				var imeiBytes = System.Text.Encoding.ASCII.GetBytes(imei);
				var bytes = new byte[imeiBytes.Length + 2];
				Array.Copy(EndianBitConverter.GetBytes((short)imeiBytes.Length), 0, bytes, 0, 2);
				Array.Copy(imeiBytes, 0, bytes, 2, imeiBytes.Length);

				fileWriter = new RecordsFileWriter(fileInfo);
				fileWriter.Write(bytes);

				// Each pass requests one batch of records and leaves only by returning, either on
				// a failure or when the device signals that no more data follows.
				while (true)
				{
					var getRecordsCommand = _commandFactory.CreateCommand(AdvancedCommand.CommandId.GetRecords);
					var getRecordsResult = await Link.WriteAsync(getRecordsCommand.Value, cancellationToken)
						.OnSuccess(() => AdvancedReadInternal(getRecordsCommand.Value, cancellationToken)).ConfigureAwait(false);
					if (getRecordsResult.IsFailure) 
					{
						Log.ErrorFormat("Failed to read records. Error: {0}", getRecordsResult.Error);
						return Result.Fail(getRecordsResult.Error);
					}

					short packageCount;
					short length;
					// While the response parses as a records-count packet, its package count is
					// reported as Download progress and another response is read. The inner loop
					// ends on the first response that is not a count packet.
					while (RecordsCountResponse.TryParse(getRecordsResult.Value, out packageCount, out length))
					{
						Messenger.Instance.Send<TransmissionEventArgs>(new TransmissionEventArgs(TransmissionState.Download, packageCount));
						getRecordsResult = await AdvancedReadInternal(getRecordsCommand.Value, getRecordsCommand.Value.ExpectedResponseId, AdvancedCommand.ResponseId.RecordsCount, cancellationToken)
							.ConfigureAwait(false);

						if (getRecordsResult.IsFailure) 
						{
							Log.ErrorFormat("Failed to read records. Error: {0}", getRecordsResult.Error);
							return Result.Fail(getRecordsResult.Error);
						}
					}

					int ack;

					// A response that is not an ack, or an ack of zero, ends the transfer as a
					// success, and the records written so far are saved in the finally block.
					if (!AckResponse.TryParse(getRecordsResult.Value, out ack) || ack == 0)
					{
						return Result.Ok();
					}
					const AdvancedCommand.CommandId confirmRecordCommand = AdvancedCommand.CommandId.ConfirmRecord;
					// After a nonzero ack, the next response is read as a Records response
					// carrying the record bytes; an empty payload also ends the transfer as a
					// success.
					var confirmRecordResult = await AdvancedReadInternal(getRecordsCommand.Value, AdvancedCommand.ResponseId.Records, cancellationToken)
						.ConfigureAwait(false);

					if (confirmRecordResult.IsFailure)
					{
						Log.ErrorFormat("Failed to read records. Error: {0}", confirmRecordResult.Error);
						return Result.Fail(confirmRecordResult.Error);
					}

					if (confirmRecordResult.Value.PayloadLength == 0)
					{
						return Result.Ok();
					}

					// The writer's return value is passed on as Receive progress.
					var receivedPacketCount = fileWriter.Write(confirmRecordResult.Value.PayloadBytes);
					Messenger.Instance.Send<TransmissionEventArgs>(new TransmissionEventArgs(TransmissionState.Receive, receivedPacketCount));

					// Each batch is confirmed before the next GetRecords request, and a failed
					// confirmation aborts the transfer.
					var confirmRecordCommandResult = await _commandFactory.CreateCommand(confirmRecordCommand)
						.ToTaskResult("Invalid command")
						.OnSuccess(command => Link.WriteAsync(command, cancellationToken).OnSuccess(() => AdvancedReadInternal(command, cancellationToken)))
						.ConfigureAwait(false);

					if (confirmRecordCommandResult.IsFailure)
					{
						Log.ErrorFormat("Failed to read records. Error: {0}", confirmRecordCommandResult.Error);
						return Result.Fail(confirmRecordCommandResult.Error);
					}
				}
			}
			finally 
			{
				// These steps run on every exit, including exceptions. The semaphore is released
				// before the file is saved, and Save runs only when a writer was created.
				Messenger.Instance.Send<TransmissionEventArgs>(new TransmissionEventArgs(TransmissionState.Close, 0));
				_semaphore.Release();
				fileWriter?.Save();
				Log.Debug("[Reading records] End");
			}
		}

		/// <summary>
		/// Reads flash response
		/// </summary>
		/// <param name="commandId">Command id</param>
		/// <param name="cancellationToken">Cancellation</param>
		/// <returns>Response array or error</returns>
		/// <remarks>
		/// Should be run inside task
		/// </remarks>
		public async Task<Result<List<ResponseValue>>> ReadFirmwareOperationUpAsync(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);

			try
			{
				var command = _commandFactory.CreateCommand(commandId)
					.ToResult("Invalid command");

				if (command.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(command.Error);
				}

				// The Ack response is turned into the number of further responses to read, and a
				// failure at any step stops the operation before anything is collected.
				var packetsToRead = await Link.WriteAsync(command.Value, cancellationToken)
					.OnSuccess(() => AdvancedReadInternal(command.Value, AdvancedCommand.ResponseId.Ack, cancellationToken))
					.OnSuccess(response => response.ToAdditionalResponsesCount(AdvancedCommand.ResponseId.Ack))
					.ConfigureAwait(false);

				if (packetsToRead.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(packetsToRead.Error);
				}

				Log.DebugFormat("Expected packets: {0}", packetsToRead.Value);

				var responseValues = new List<ResponseValue>();

				// Exactly that many responses are read, each split into values by
				// StatusDataResponse.GetValues and appended. A count of zero returns an empty
				// list, and any failed read discards everything gathered so far.
				for (int i = 0; i < packetsToRead.Value; i++)
				{
					var read = await AdvancedReadInternal(command.Value, cancellationToken)
						.OnSuccess(response => Result.Ok(StatusDataResponse.GetValues(response)))
						.OnSuccess(responseValues.AddRange)
						.ConfigureAwait(false);

					if (read.IsFailure)
					{
						return Result.Fail<List<ResponseValue>>(read.Error);
					}
				}

				return Result.Ok(responseValues);
			}
			finally
			{
				_semaphore.Release();
			}
		}
		#endregion
	}
}
