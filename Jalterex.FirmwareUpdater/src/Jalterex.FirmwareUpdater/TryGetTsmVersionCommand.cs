/*
 * Asks a device for its version with a status query. On a matching reply it reports a TSM device
 * whose version is the four comma-separated reply fields joined by dots.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    internal static class TryGetTsmVersionCommand
    {
        // $SMRSP,STA,0,01,00,11,37*
        private static readonly Regex Regex = new Regex(@"\$SMRSP,STA,0,(?<branch>[^,]+),(?<minor>[^,]+),(?<major>[^,]+),(?<revision>[^,]+)\*");

        public static async Task<(bool success, DeviceType deviceType, string version)> TryGetVersion(IPort handler, CancellationToken cancellationToken)
        {
            var match = await handler.ExecuteAsync("$SMSTA,0\r\n", Regex, cancellationToken).ConfigureAwait(false);

            if (match == null)
                return (false, DeviceType.Unknown, string.Empty);

            var branch = match.Groups["branch"].Value;
            var minor = match.Groups["minor"].Value;
            var major = match.Groups["major"].Value;
            var revision = match.Groups["revision"].Value;

            var version = $"{branch}.{minor}.{major}.{revision}";

            return (true, DeviceType.TSM, version);
        }
    }
}
