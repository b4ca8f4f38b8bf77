/*
 * Adds WaitForRemovalAsync overloads that supply -1 when no timeout is given and turn a TimeSpan
 * into whole milliseconds by dividing its ticks by 10,000. So 1.5 ms becomes 1 and
 * Timeout.InfiniteTimeSpan becomes -1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortWaitForRemovalAsync
	{
		public static Task<bool> WaitForRemovalAsync(this IPort port, CancellationToken cancellationToken = default(CancellationToken)) =>
			port.WaitForRemovalAsync(-1, cancellationToken);

		public static Task<bool> WaitForRemovalAsync(this IPort port, int timeout, CancellationToken cancellationToken = default(CancellationToken)) =>
			port.WaitForRemovalAsync(timeout, cancellationToken);

		public static Task<bool> WaitForRemovalAsync(this IPort port, TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken)) =>
			port.WaitForRemovalAsync((int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
	}
}
