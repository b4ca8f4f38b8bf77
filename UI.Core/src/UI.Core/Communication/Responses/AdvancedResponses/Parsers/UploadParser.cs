/*
 * On acceptance, reads how many packets the device takes before each acknowledgement.
 */
using Jalterex.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Upload notification answer: [status 1: 0 = accepted][packets before each ACK 2: BE].
    public sealed class UploadParser
    {
        private readonly AdvancedResponse _response;

        public UploadParser(AdvancedResponse response) => _response = response;

        /// <summary>
        /// Needs at least 3 bytes and status 0. A short answer and a refusal both give the same
        /// failure.
        /// </summary>
        public Result<int> GetValue() =>
            _response.PayloadLength >= 3 && _response.PayloadBytes[0] == 0
                ? Result.Ok((int)EndianBitConverter.ToUInt16(_response.PayloadBytes, 1))
                : Result.Fail<int>("Device refused the file upload");
    }
}
