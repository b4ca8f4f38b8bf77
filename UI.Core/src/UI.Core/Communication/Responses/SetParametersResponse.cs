/*
 * Extracts the value of a scalar tagged answer as a single value with key 0.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalterex.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    // Scalar answers "<TAG>:<value>\r" (e.g. "<SETPARAM_RESULT>:<count>\r", "<CFG_STORE>:1\r") give one value with key 0.
    public static class SetParametersResponse
    {
        public static Result<List<ResponseValue>> GetResponseValues(Response response)
        {
            // Matches the first tag of capitals and underscores that is followed by ':' and takes
            // the text up to the next '\r'. The value may be empty. A null response or an untagged
            // text fails.
            var match = Regex.Match(response?.Text ?? string.Empty, "<[A-Z_]+>:([^\r]*)");
            return match.Success
                ? Result.Ok(new List<ResponseValue> { new ResponseValue(0, match.Groups[1].Value) })
                : Result.Fail<List<ResponseValue>>("Invalid answer");
        }
    }
}
