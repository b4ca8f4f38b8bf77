/*
 * Queries a device's version with a device-info command. The version text comes from the reply,
 * and the device type is chosen from the port's own type or from which reply tag matched.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    internal static class TryGetVersionCommand
    {
        /// <summary>
        /// Both AT alternatives share one group name, so either tag sets the AT group; the version
        /// runs up to the next comma or line break.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"tst:(?:(?<FM>fm_device_inf)|(?<AT>at_device_inf)|(?<AT>at_ver)):(?<Version>[^,\r\n]+)[,\r\n]", RegexOptions.Multiline | RegexOptions.Compiled);

        public static async Task<(bool success, DeviceType deviceType, string version)> TryGetVersion(IPort handler, CancellationToken cancellationToken)
        {
            var match = await handler.ExecuteAsync(".tst_device_info\r\n", Regex, cancellationToken).ConfigureAwait(false);

            if (match == null)
                return (false, DeviceType.Unknown, string.Empty);

            var deviceType = GetDeviceType(handler, match);
            var version = match.Groups["Version"].Value;

            return (true, deviceType, version);
        }

        private static DeviceType GetDeviceType(IPort handler, Match match)
        {
            // A port already reporting FMB wins over whatever tag the reply carried.
            if(handler.DeviceType == DeviceType.FMB)
                return DeviceType.FMB;

            if (match.Groups["FM"].Success)
                return DeviceType.FM;

            if (match.Groups["AT"].Success)
                return DeviceType.AT;

            return DeviceType.Unknown;
        }
    }
}
