/*
 * Asks a device for its IMEI by sending a status query through the port and taking a 15-digit
 * number from the matching reply.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    internal static class TryGetTsmImeiCommand
    {
        private static readonly Regex Regex = new Regex(@"\$SMRSP,STA,1,(?<imei>\d{15})\*", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static async Task<(bool success, string imei)> TryGetImei(IPort handler, CancellationToken cancellationToken)
        {
            var match = await handler.ExecuteAsync("$SMSTA,1\r\n", Regex, cancellationToken).ConfigureAwait(false);

            // A missing or unmatched reply yields failure with an empty IMEI rather than an
            // exception.
            if (match == null)
                return (false, string.Empty);

            var imei = match.Groups["imei"].Value;

            return (true, imei);
        }
    }
}
