/*
 * Decodes a status answer's value with the StatusResponse value layout into a list.
 */
using System.Collections.Generic;
using System.Linq;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public static class StatusDataResponse
    {
        public static List<ResponseValue> GetValues(AdvancedResponse response) => response.Value.Decode(AdvancedAssembly.StatusResponse.Values).ToList();
    }
}
