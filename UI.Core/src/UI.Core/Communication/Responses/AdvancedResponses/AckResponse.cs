namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // Answer to GetRecords: [ack 1]: 1 = a Records answer follows, 0 = no more records.
    public static class AckResponse
    {
        public static bool TryParse(AdvancedResponse response, out int ack)
        {
            // An empty payload gives ack 0 and returns false, so callers must check the return
            // value.
            ack = response.PayloadLength > 0 ? response.PayloadBytes[0] : 0;
            return response.PayloadLength > 0;
        }
    }
}
