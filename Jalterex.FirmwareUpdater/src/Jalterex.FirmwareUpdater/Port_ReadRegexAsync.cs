/*
 * Reads from a port until the accumulated text matches a regex, and returns the match or null. The
 * public overloads route to a token-only loop. A timeout other than -1 is turned into a timed
 * cancellation token, which is linked with the caller's token when that token can be cancelled.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortReadRegexAsync
	{
		public static Task<Match> ReadRegexAsync(this IPort port, Regex regex, CancellationToken cancellationToken = default) =>
			ReadRegexAsyncImpl(port, regex, cancellationToken);

		public static Task<Match> ReadRegexAsync(this IPort port, Regex regex, int timeout, CancellationToken cancellationToken = default) =>
			ReadRegexAsyncImpl(port, regex, timeout, cancellationToken);

		public static Task<Match> ReadRegexAsync(this IPort port, Regex regex, TimeSpan timeout, CancellationToken cancellationToken = default) =>
			ReadRegexAsyncImpl(port, regex, (int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);

		private static async Task<Match> ReadRegexAsyncImpl(IPort port, Regex regex, CancellationToken cancellationToken)
		{
			const int size = 1024;

			var buffer = new byte[size];

			var text = string.Empty;

			try
			{
				// Each pass reads up to 1024 bytes, appends them as ASCII and matches against all
				// the text so far, so a reply split over several reads still matches. A negative
				// length, cancellation or an OperationCanceledException each end with null.
				while (!cancellationToken.IsCancellationRequested)
				{
					var length = await port.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);

					if (length < 0)
						return null;

					if (length > 0)
						text += Encoding.ASCII.GetString(buffer, 0, length);

					var match = regex.Match(text);

					if (match.Success)
						return match;
				}

				return null;
			}
			catch (OperationCanceledException)
			{
				return null;
			}
		}

		private static Task<Match> ReadRegexAsyncImpl(IPort port, Regex regex, int timeout, CancellationToken cancellationToken)
		{
			if (timeout != -1)
				return ReadWithTimeoutAsync();

			return ReadRegexAsyncImpl(port, regex, cancellationToken);

			async Task<Match> ReadWithTimeoutAsync()
			{
				if (cancellationToken.CanBeCanceled)
				{
					using (var source = new CancellationTokenSource())
					{
						using (var linked = CancellationTokenSource.CreateLinkedTokenSource(source.Token, cancellationToken))
						{
							// When the timer fires, the loop sees the linked token cancelled and
							// returns null instead of throwing.
							source.CancelAfter(timeout);

							return await ReadRegexAsyncImpl(port, regex, linked.Token).ConfigureAwait(false);
						}
					}
				}

				using (var source = new CancellationTokenSource())
				{
					source.CancelAfter(timeout);

					return await ReadRegexAsyncImpl(port, regex, source.Token).ConfigureAwait(false);
				}
			}
		}
	}
}
