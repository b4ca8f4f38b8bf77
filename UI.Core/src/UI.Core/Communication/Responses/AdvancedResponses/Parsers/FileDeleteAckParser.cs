/*
 * Turns the device's delete answer into success, or into a failure that carries the device's
 * reason text.
 */
using System.Text;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Delete answer: [status 1: 0 = deleted][reason, ASCII].
    public sealed class FileDeleteAckParser
    {
        private readonly AdvancedResponse _response;

        public FileDeleteAckParser(AdvancedResponse response) => _response = response;

        /// <summary>
        /// An empty payload also fails. Min and Max keep the reason's start and length in range, so
        /// an empty payload gives offset 0, length 0 and an empty reason.
        /// </summary>
        public Result GetValue() =>
            _response.PayloadLength > 0 && _response.PayloadBytes[0] == 0
                ? Result.Ok()
                : Result.Fail($"Device did not delete the file: {Encoding.ASCII.GetString(_response.PayloadBytes, System.Math.Min(1, _response.PayloadLength), System.Math.Max(0, _response.PayloadLength - 1))}");
    }
}
