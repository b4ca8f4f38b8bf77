/*
 * Validates raw answers and turns failures into messages. ToAdvancedResponse checks length, then
 * CRC, then whether the answer id is one the caller expects. Only then does it build an
 * AdvancedResponse; a wrong id becomes the message from DecodeErrorMessage.
 * ToAdditionalResponsesCount reads the leading count from an accepted answer.
 */
using System.Linq;
using System.Text;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // Error answers: InvalidCrcError (the device got a bad CRC), Error (payload = ASCII reason); a count answer's payload starts with the count [2: BE].
    public static class AdvancedResponseExtensions
    {
        // Callers read Id as a property (ackResponse.Id == ResponseId.NoResponse), which a classic this-extension method
        // can't add to SerialPortWrapper.Response, so this one member is in an extension block.
        extension(Response response)
        {
            // Null or header-short data reads as NoResponse instead of being cast from RealId, so
            // such answers compare equal to ResponseId.NoResponse.
            public ResponseId Id => response?.Data == null || response.Data.Length < 12 ? ResponseId.NoResponse : (ResponseId)response.RealId;
        }

        public static Result<AdvancedResponse> ToAdvancedResponse(this Response response, ResponseId[] expected)
        {
            var data = response?.Data;
            // A frame is 12 header bytes, the payload whose length sits at offset 10, and a 2-byte
            // CRC. A payload of 3 requires exactly 17 bytes, and any other length fails here.
            if (data == null || data.Length < 14 || data.Length != 14 + EndianBitConverter.ToUInt16(data, 10))
                return Result.Fail<AdvancedResponse>("Incomplete response");

            // The CRC covers everything but its own last two bytes. It is checked before the id,
            // so a corrupted id is reported as a CRC failure rather than as an unexpected answer.
            if (AdvancedCommand.Crc16(data, 0, data.Length - 2) != EndianBitConverter.ToUInt16(data, data.Length - 2))
                return Result.Fail<AdvancedResponse>("Invalid CRC of the response");

            // Even an Error answer fails here unless the caller lists ResponseId.Error in
            // expected.
            return expected.Contains(response.Id)
                ? Result.Ok(new AdvancedResponse(response))
                : Result.Fail<AdvancedResponse>(response.DecodeErrorMessage(response.Id).Error);
        }

        public static Result<string> DecodeErrorMessage(this Response response, ResponseId id)
        {
            var data = response.Data;
            // The reason text is the payload between the 12-byte header and the CRC, empty when
            // the frame has no payload.
            var text = data.Length > 14 ? Encoding.ASCII.GetString(data, 12, data.Length - 14) : "";
            // Every branch returns a failure; the Result carries only its Error text.
            switch (id)
            {
                case ResponseId.InvalidCrcError: return Result.Fail<string>("Device received the command with an invalid CRC");
                case ResponseId.Error: return Result.Fail<string>($"Device refused the command: {text}");
                case ResponseId.NoResponse: return Result.Fail<string>("No response received");
                default: return Result.Fail<string>($"Unexpected response {id}");
            }
        }

        /// <summary>
        /// Only the first two payload bytes are read, and expected appears only in the failure
        /// message, so any answer with at least two payload bytes yields a count.
        /// </summary>
        public static Result<int> ToAdditionalResponsesCount(this AdvancedResponse response, ResponseId expected) =>
            response.PayloadLength >= 2
                ? Result.Ok((int)EndianBitConverter.ToUInt16(response.PayloadBytes, 0))
                : Result.Fail<int>($"{expected} answer without a count of further answers");
    }
}
