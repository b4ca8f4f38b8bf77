/*
 * Reads the status and the retries left from a SIM PIN operation answer.
 */
using Jalterex.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    // Answer to the SIM PIN operation: "<PIN_OP>:<status>,<retries left>\r" (status 0: done, otherwise the device's error code).
    public static class SimOperationResponse
    {
        /// <summary>
        /// A missing tag or an answer that does not parse becomes a failure with a fixed message.
        /// </summary>
        public static Result<SimOperationInfo> GetResponseValues(Response response) =>
            response.ToSimOperationInfo().ToResult("Invalid SIM operation answer");

        public static SimOperationInfo ToSimOperationInfo(this Response response)
        {
            // Needs exactly two integers. "<PIN_OP>:0,3" gives status 0 with 3 retries left; any
            // other shape gives null.
            var fields = TextResponse.Payload(response, "PIN_OP")?.Split(',');
            return fields != null && fields.Length == 2 && int.TryParse(fields[0], out var status) && int.TryParse(fields[1], out var retries)
                ? new SimOperationInfo(status, retries)
                : null;
        }
    }
}
