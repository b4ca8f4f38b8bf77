using System.Text;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Certificate request answer: the certificate's path on the device, ASCII; empty when the device holds none.
    public sealed class CertificateExistenceInDeviceParser
    {
        private readonly AdvancedResponse _response;

        public CertificateExistenceInDeviceParser(AdvancedResponse response) => _response = response;

        /// <summary>
        /// Trailing NUL padding is stripped; an empty result is still a success, meaning no
        /// certificate.
        /// </summary>
        public Result<string> GetValue() => Result.Ok(Encoding.ASCII.GetString(_response.PayloadBytes).TrimEnd('\0'));
    }
}
