using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager
    {
        public Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken) =>
            ExecuteAdvancedCommandWithResponse(CommandId.BleDiscover, null, cancellationToken).OnSuccess(response => GetBleDiscoverInfo(response));

        public Task<Result> StopCaptureAcc(CancellationToken cancellationToken) => ExecuteAdvancedCommand(CommandId.StopAcc, cancellationToken);

        // SetDout payload: [output id 1][state 1: 1 = on, 0 = off].
        public Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(CommandId.SetDout, new[] { (byte)id, (byte)1 }, cancellationToken);

        /// <summary>
        /// Same SetDout payload as ToggleOnDout, with state 0.
        /// </summary>
        public Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(CommandId.SetDout, new[] { (byte)id, (byte)0 }, cancellationToken);

        /// <summary>
        /// A null response passes null text to BluetoothControlInfo.Parse.
        /// </summary>
        private static Result<BluetoothControlInfo> GetBluetoothControlInfo(Response response) => BluetoothControlInfo.Parse(response?.Text);

        private Task<Result<List<AdvancedResponse>>> GetAdditionalResponses(AdvancedCommand command, ResponseId expectedResponseId, CancellationToken cancellationToken) =>
            ReadExtendedResponse(command, expectedResponseId, cancellationToken);

        private Task<Result> DownloadRecords(string imei, FileInfo fileInfo, CancellationToken cancellationToken) =>
            ReadRecordsAsync(imei, fileInfo, cancellationToken);

        private static Result<List<ResponseValue>> ParseBleServices(AdvancedResponse response) => Result.Ok(new BleServicesParser(response).GetValue());

        private Task<Result<FileDataAckNackInfo>> SendPacketToDevice(int packetNumber, byte[] data, CancellationToken cancellationToken, bool expectingAck = false) =>
            SendDataPacket(packetNumber, data, expectingAck, cancellationToken);

        /// <summary>
        /// Bytes left for one chunk, never negative. Example: length 1000, chunk 256, offset 768
        /// gives 232. Offset 1024 gives 0.
        /// </summary>
        private static int DetermineBytesToTake(int length, int offset, int chunkSize) => Math.Max(0, Math.Min(chunkSize, length - offset));

        /// <summary>
        /// Packet numbers are 1-based: packet 3 with chunk 256 starts at offset 512. Loops while
        /// the device keeps answering with code 2 and a new packet number to resend.
        /// </summary>
        private async Task<Result> ResendRequestedPacket(byte[] fileBytes, int chunkSize, int packetNumber, CancellationToken cancellationToken)
        {
            while (true)
            {
                int offset = (packetNumber - 1) * chunkSize;
                // Rejects packet 0, negative numbers and offsets past the file end before anything
                // is sent.
                if (packetNumber < 1 || offset >= fileBytes.Length)
                    return Result.Fail($"Device asked to resend packet {packetNumber}, which the file does not have");

                // The packet number is converted to network (big-endian) byte order before
                // sending.
                var ackNack = await SendPacketToDevice(IPAddress.HostToNetworkOrder(packetNumber),
                    fileBytes.Skip(offset).Take(DetermineBytesToTake(fileBytes.Length, offset, chunkSize)).ToArray(), cancellationToken, true).ConfigureAwait(false);
                if (ackNack.IsFailure)
                    return ackNack;
                // Codes 0 and 1 end with success, 2 continues the loop, and any other code is
                // returned as a failure.
                if (ackNack.Value.ReturnCode != 2)
                    return ackNack.Value.ReturnCode <= 1 ? Result.Ok() : Result.Fail($"Device returned code {ackNack.Value.ReturnCode} to the resent packet {packetNumber}");
                packetNumber = ackNack.Value.PacketNumberToResend;
            }
        }

        /// <summary>
        /// Accepts either of two response ids, for example a data reply or another RecordsCount.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(AdvancedCommand command, ResponseId expected, ResponseId alsoExpected, CancellationToken cancellationToken) =>
            AdvancedReadInternal(command, new[] { expected, alsoExpected }, cancellationToken);
    }
}
