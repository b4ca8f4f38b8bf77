/*
 * Reads the package count and the length from a RecordsCount answer.
 */
using SerialPortWrapper;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // RecordsCount answer: [package count 2: BE signed][length 2: BE signed].
    public static class RecordsCountResponse
    {
        public static bool TryParse(AdvancedResponse response, out short packageCount, out short length)
        {
            // With another id or fewer than 4 payload bytes, both outputs are 0 and the method
            // returns false. For example, bytes 00 05 00 40 give 5 and 64.
            bool ok = response.Response.Id == ResponseId.RecordsCount && response.PayloadLength >= 4;
            packageCount = ok ? EndianBitConverter.ToInt16(response.PayloadBytes, 0) : (short)0;
            length = ok ? EndianBitConverter.ToInt16(response.PayloadBytes, 2) : (short)0;
            return ok;
        }
    }
}
