/*
 * Adds WaitForArrivalAsync overloads that pass -1 when no timeout is given and convert a TimeSpan
 * to whole milliseconds by dividing its ticks by 10,000. Fractions are dropped, and
 * Timeout.InfiniteTimeSpan becomes -1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortWaitForArrivalAsync
	{
		public static Task<bool> WaitForArrivalAsync(this IPort port, CancellationToken cancellationToken = default(CancellationToken)) =>
			port.WaitForArrivalAsync(-1, cancellationToken);

		public static Task<bool> WaitForArrivalAsync(this IPort port, int timeout, CancellationToken cancellationToken = default(CancellationToken)) =>
			port.WaitForArrivalAsync(timeout, cancellationToken);

		public static Task<bool> WaitForArrivalAsync(this IPort port, TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken)) =>
			port.WaitForArrivalAsync((int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
	}
}
