/*
 * Reads the device's answer to an uploaded data packet as a return code and the packet number to
 * resend.
 */
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Answer to an uploaded FileDataPacket: [return code 1][packet number to resend 4: BE].
    public sealed class FileDataAckNackPacketParser
    {
        private readonly AdvancedResponse _response;

        public FileDataAckNackPacketParser(AdvancedResponse response) => _response = response;

        /// <summary>
        /// A payload under 5 bytes fails. A longer payload is accepted, and its bytes past offset 4
        /// are ignored.
        /// </summary>
        public Result<FileDataAckNackInfo> GetValue() =>
            _response.PayloadLength < 5
                ? Result.Fail<FileDataAckNackInfo>("Invalid file data ACK/NACK")
                : Result.Ok(new FileDataAckNackInfo(_response.PayloadBytes[0], EndianBitConverter.ToInt32(_response.PayloadBytes, 1)));
    }
}
