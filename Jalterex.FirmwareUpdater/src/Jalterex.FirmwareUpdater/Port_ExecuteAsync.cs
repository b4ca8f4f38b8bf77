/*
 * Runs request-response exchanges on a port. The first method keeps writing the command until a
 * write reports success, then reads until the regex matches. The second passes the port and
 * timeout to the operation's TryExecute.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
	public static class PortExecuteAsync
	{
		public static async Task<Match> ExecuteAsync(this IPort port, string command, Regex regex, CancellationToken cancellationToken)
		{
			// If the token is cancelled before any write succeeds, the read still runs and returns
			// null at once.
			while (!cancellationToken.IsCancellationRequested)
				if (await port.WriteStringAsync(command, cancellationToken).ConfigureAwait(false))
					break;

			return await port.ReadRegexAsync(regex, cancellationToken).ConfigureAwait(false);
		}

		public static async Task<TResult> ExecuteAsync<TResult>(this IPort port, IOperation<TResult> operation, int timeout = -1,
			CancellationToken cancellationToken = default) =>
			await operation.TryExecute(port, timeout, cancellationToken).ConfigureAwait(false);
	}
}
