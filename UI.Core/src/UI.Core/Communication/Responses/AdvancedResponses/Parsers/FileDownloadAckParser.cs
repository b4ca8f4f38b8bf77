/*
 * Checks the download answer and, when the file will follow, reads its size, chunk count and CRC
 * into a DownloadItem.
 */
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Download answer: [status 1: 0 = file follows][file size 4: BE][chunk count 4: BE][file CRC-16 2: BE]; the chunks follow as FileDataPacket answers.
    public sealed class FileDownloadAckParser
    {
        private readonly AdvancedResponse _response;

        public FileDownloadAckParser(AdvancedResponse response) => _response = response;

        public Result<DownloadItem> GetValue()
        {
            var p = _response.PayloadBytes;
            // Fails on a payload under 11 bytes or on a nonzero status. A payload of 1 to 10 bytes
            // reports its first byte as the status.
            if (p.Length < 11 || p[0] != 0)
                return Result.Fail<DownloadItem>(p.Length == 0 ? "Invalid download answer" : $"Device cannot send the file (status {p[0]})");

            // Offsets 1, 5 and 9 follow the 4 + 4 + 2 byte layout that comes after the status
            // byte.
            return Result.Ok(new DownloadItem(EndianBitConverter.ToUInt32(p, 1), EndianBitConverter.ToUInt32(p, 5), EndianBitConverter.ToUInt16(p, 9)));
        }
    }
}
