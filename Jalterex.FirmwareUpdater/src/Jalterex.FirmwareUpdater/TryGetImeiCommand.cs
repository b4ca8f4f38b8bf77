using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    internal static class TryGetImeiCommand
    {
        /// <summary>
        /// Takes exactly 15 digits followed by a comma, CR or LF.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"tst:imei:(?<imei>\d{15})[,\r\n]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static async Task<(bool success, string imei)> TryGetImei(IPort handler, CancellationToken cancellationToken)
        {
            var match = await handler.ExecuteAsync(".tst_imei\r\n", Regex, cancellationToken).ConfigureAwait(false);

            // No match gives false and an empty IMEI.
            if (match == null)
                return (false, string.Empty);

            return (true, match.Groups["imei"].Value);
        }
    }
}
