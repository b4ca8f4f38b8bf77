/*
 * Turns the StartAcc answer into success, or into a failure that names the status byte.
 */
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // StartAcc answer: [status 1: 0 = capture started].
    public sealed class StartAccResponseParser
    {
        private readonly AdvancedResponse _response;

        public StartAccResponseParser(AdvancedResponse response) => _response = response;

        /// <summary>
        /// An empty payload fails and puts -1 in the message, a value no status byte can hold.
        /// </summary>
        public Result GetValue() =>
            _response.PayloadLength > 0 && _response.PayloadBytes[0] == 0
                ? Result.Ok()
                : Result.Fail($"Device did not start the accelerometer capture (status {(_response.PayloadLength > 0 ? _response.PayloadBytes[0] : -1)})");
    }
}
