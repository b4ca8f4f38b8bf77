/*
 * Adds WriteAsync overloads that reduce an array, an offset and count, or an ArraySegment to the
 * five-argument write, which takes a millisecond timeout and returns a success flag. A missing
 * timeout becomes -1. A TimeSpan is divided by 10,000 ticks and truncated, so 2.5 ms becomes 2.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortWriteAsync
	{
		public static Task<bool> WriteAsync(this IPort port, byte[] array, CancellationToken cancellationToken = default) =>
			port.WriteAsync(array, 0, array.Length, -1, cancellationToken);

		/// <summary>
		/// Only the segment's window of its array is written: Count bytes starting at Offset.
		/// </summary>
		public static Task<bool> WriteAsync(this IPort port, ArraySegment<byte> arraySegment, CancellationToken cancellationToken = default) =>
			port.WriteAsync(arraySegment.Array, arraySegment.Offset, arraySegment.Count, -1, cancellationToken);

		public static Task<bool> WriteAsync(this IPort port, byte[] array, int offset, int count,
			CancellationToken cancellationToken = default) =>
			port.WriteAsync(array, offset, count, -1, cancellationToken);

		/// <summary>
		/// Unlike the matching read overload, this timeout has no default, so an array passed with
		/// only a token lands on the first overload.
		/// </summary>
		public static Task<bool> WriteAsync(this IPort port, byte[] array, int timeout,
			CancellationToken cancellationToken = default) =>
			port.WriteAsync(array, 0, array.Length, timeout, cancellationToken);

		/// <summary>
		/// A segment passed with only a token binds to the earlier overload rather than this one,
		/// because C# prefers the candidate that needs no defaulted arguments. Both end up with
		/// timeout -1.
		/// </summary>
		public static Task<bool> WriteAsync(this IPort port, ArraySegment<byte> arraySegment, int timeout = -1,
			CancellationToken cancellationToken = default) =>
			port.WriteAsync(arraySegment.Array, arraySegment.Offset, arraySegment.Count, timeout, cancellationToken);

		public static Task<bool> WriteAsync(this IPort port, byte[] array, int offset, int count, int timeout,
			CancellationToken cancellationToken = default) =>
			port.WriteAsync(array, offset, count, timeout, cancellationToken);

		public static Task<bool> WriteAsync(this IPort port, byte[] array, TimeSpan timeout,
		                                    CancellationToken cancellationToken = default) =>
			port.WriteAsync(array, 0, array.Length, (int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);

		public static Task<bool> WriteAsync(this IPort port, ArraySegment<byte> arraySegment, TimeSpan timeout,
		                                    CancellationToken cancellationToken = default) =>
			port.WriteAsync(arraySegment.Array, arraySegment.Offset, arraySegment.Count, (int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);

		public static Task<bool> WriteAsync(this IPort port, byte[] array, int offset, int count, TimeSpan timeout,
		                                    CancellationToken cancellationToken = default) =>
			port.WriteAsync(array, offset, count, (int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
	}
}
