/*
 * An IMEI passes when the container lists no devices or lists that exact IMEI.
 */
using Jalterex.Firmware;

namespace Jalterex.FirmwareUpdater
{
    public static class IsImeiAllowedOperator
    {
        public static bool IsImeiAllowed(this FrameContainer container, string imei) => container.Devices.Count == 0 || container.Devices.Contains(imei);
    }
}
