/*
 * Splits a file data answer into its chunk number and the data bytes that follow it.
 */
using System.Linq;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // File data answer: [chunk number 4: BE, from 1][data].
    public sealed class FileDownloadChunkParser
    {
        private readonly AdvancedResponse _response;

        public FileDownloadChunkParser(AdvancedResponse response) => _response = response;

        /// <summary>
        /// A payload of exactly 4 bytes gives a chunk with empty data. A payload under 4 bytes
        /// fails.
        /// </summary>
        public Result<DownloadChunk> GetValue() =>
            _response.PayloadLength < 4
                ? Result.Fail<DownloadChunk>("Invalid file data packet")
                : Result.Ok(new DownloadChunk(EndianBitConverter.ToUInt32(_response.PayloadBytes, 0), _response.PayloadBytes.Skip(4).ToArray()));
    }
}
