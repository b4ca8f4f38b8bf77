/*
 * Reads one chunk of up to 1024 bytes from a port and decodes it as ASCII, without waiting for
 * more data. A zero or negative read length gives an empty string. The TimeSpan overload truncates
 * the timeout to whole milliseconds.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortReadStringAsync
	{
		public static Task<string> ReadStringAsync(this IPort port, CancellationToken cancellationToken = default(CancellationToken)) =>
			ReadStringAsync(port, -1, cancellationToken);

		public static async Task<string> ReadStringAsync(this IPort port, int timeout, CancellationToken cancellationToken = default(CancellationToken))
		{
			const int size = 1024;

			var buffer = new byte[size];

			// This binds to the array-and-timeout ReadAsync extension, which reads into the whole
			// buffer.
			var length = await port.ReadAsync(buffer, timeout, cancellationToken).ConfigureAwait(false);

			return length > 0
				? Encoding.ASCII.GetString(buffer, 0, length)
				: string.Empty;
		}

		public static Task<string> ReadStringAsync(this IPort port, TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken)) =>
			ReadStringAsync(port, (int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
	}
}
