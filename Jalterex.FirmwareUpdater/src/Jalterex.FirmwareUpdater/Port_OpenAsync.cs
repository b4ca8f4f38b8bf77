/*
 * Adds OpenAsync overloads that pass -1 when no timeout is given, or convert a TimeSpan to whole
 * milliseconds, so Timeout.InfiniteTimeSpan also becomes -1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortOpenAsync
	{
		public static Task<bool> OpenAsync(this IPort port, CancellationToken cancellationToken = default) =>
			port.OpenAsync(-1, cancellationToken);

		public static Task<bool> OpenAsync(this IPort port, TimeSpan timeout, CancellationToken cancellationToken = default) =>
			port.OpenAsync((int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
	}
}
