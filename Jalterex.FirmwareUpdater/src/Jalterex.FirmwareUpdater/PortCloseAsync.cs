/*
 * Adds CloseAsync overloads to IPort that take no timeout or a TimeSpan.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    public static class PortCloseAsync
    {
        public static Task<bool> CloseAsync(this IPort port, CancellationToken cancellationToken = default(CancellationToken))
        {
            // -1 means no time limit.
            return port.CloseAsync(-1, cancellationToken);
        }

        public static Task<bool> CloseAsync(this IPort port, TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Truncates to whole milliseconds: 2.7 ms becomes 2, and anything under 1 ms becomes
            // 0, meaning no time limit.
            return port.CloseAsync((int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
        }
    }
}
