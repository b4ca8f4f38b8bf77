/*
 * Parses the configuration answer text into one value for each numeric id.
 */
using System.Collections.Generic;
using System.Linq;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    // Answer to ":cfg_getcfg\r": "<CFG>:<id>:<value>;<id>:<value>...;" then the bytes 23, 28, 20, 0, 13.
    public static class ReadConfigurationResponse
    {
        /// <summary>
        /// Cuts at the first byte 23 so the trailer is dropped. Each pair splits at its first ':'
        /// only, so a value may hold colons. Non-numeric ids are skipped. A missing CFG tag gives
        /// null.
        /// </summary>
        public static List<ResponseValue> GetResponseValues(Response response) =>
            TextResponse.Payload(response, "CFG")?.Split('\x17')[0]
                .Split(';')
                .Select(x => x.Split(new[] { ':' }, 2))
                .Where(x => x.Length == 2 && int.TryParse(x[0], out _))
                .Select(x => new ResponseValue(int.Parse(x[0]), x[1]))
                .ToList();
    }
}
