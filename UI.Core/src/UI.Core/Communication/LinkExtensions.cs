/*
 * Adds link helpers that return Results. ReadSimPin reads one answer up to a carriage return.
 * TryGetDeviceInfoFromLink opens a target, writes the info command, reads with a timeout, parses
 * DeviceInfo and closes the link. Each step of that chain runs only if the previous one succeeded,
 * and the first failure's message is what comes back.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Commands;
using UI.Core.Helpers;

namespace UI.Core.Communication
{
    public static class LinkExtensions
    {
        public static Task<Result<Response>> ReadSimPin(this ILink link, CancellationToken cancellationToken) =>
            link.ReadAsync(cancellationToken, new[] { AsciiCharacter.CarriageReturn }).ToResult("No SIM operation answer");

        // Opens the target, asks for its info and closes it again.
        public static async Task<Result<DeviceInfo>> TryGetDeviceInfoFromLink(this ILink link, string target, int timeout, CancellationToken cancellationToken)
        {
            if (!link.Connected)
                link.Close();
            // If opening fails the method returns before the try block, so Close is not called
            // after a failed open.
            var open = await link.OpenAsync(target, cancellationToken).ConfigureAwait(false);
            if (open.IsFailure)
                return Result.Fail<DeviceInfo>(open.Error);
            try
            {
                return await link.WriteAsync(InfoCommand.Default, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => link.ReadAsync(token), timeout, "Info command timed out", cancellationToken)
                        .ToResult($"No answer from {target}"))
                    .OnSuccess(response => DeviceInfo.Parse(response, target).ToResult("Failed to get info"))
                    .ConfigureAwait(false);
            }
            finally
            {
                // Runs whether the chain succeeded, failed or threw, so the link ends closed after
                // every call that got past OpenAsync.
                link.Close();
            }
        }
    }
}
