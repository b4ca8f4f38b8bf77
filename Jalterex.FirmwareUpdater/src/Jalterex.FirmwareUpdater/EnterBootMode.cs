/*
 * Puts a device into boot mode over a port, trying up to a given number of times. Each attempt
 * opens the port and sends a command chosen by device type. It then handles the restart per type:
 * a fixed wait for TM, reading startup text for FMB, or closing and reopening the port for the
 * rest. An attempt succeeds when the port yields the literal CCCC. A port that fails to open gives
 * Error, and using up every attempt gives Timeout.
 */
namespace Jalterex.FirmwareUpdater;

using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Provides operation to execute enter boot mode command.
/// </summary>
internal sealed class EnterBootModeOperation : Operation<EnterBootModeOperation.Result>
{
    public enum Result
    {
        /// <summary>
        /// Command executed successfully.
        /// </summary>
        Ok,

        /// <summary>
        /// Command could not be executed in given time.
        /// </summary>
        Timeout,

        /// <summary>
        /// A problem occur with port.
        /// </summary>
        Error,
    }

    private const string StartLocalBootloader = "Starting local bootloader...";

    private static readonly Regex Regex = new("CCCC", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Number of attempts; with zero or a negative value the loop never runs, and TryExecute
    /// returns Timeout without opening the port.
    /// </summary>
    private readonly int _retryCount;

    public EnterBootModeOperation(int retryCount)
    {
        _retryCount = retryCount;
    }

    /// <inheritdoc />
    public override async Task<Result> TryExecute(IPort port, int timeout, CancellationToken cancellationToken)
    {
        for (var i = 0; i < _retryCount; i++)
        {
            // The delays use the caller's token, so cancelling it throws TaskCanceledException
            // instead of returning a Result.
            await Task.Delay(200, cancellationToken).ConfigureAwait(false);
            // A failed open returns Error at once instead of trying again, whereas a failed
            // command write only moves on to the next attempt.
            if (!await PortOpenAsync.OpenAsync(port, cancellationToken).ConfigureAwait(false))
            {
                return Result.Error;
            }

            if (!await EnterBootMode(port, cancellationToken).ConfigureAwait(false))
            {
                continue;
            }

            await Task.Delay(200, cancellationToken).ConfigureAwait(false);

            if (port.DeviceType == DeviceType.TM)
            {
                await Task.Delay(10000, cancellationToken).ConfigureAwait(false);
            }
            else if (port.DeviceType == DeviceType.FMB)
            {
                var result = string.Empty;
                using var bootMessage = TimeCancellation.FromMilliseconds(10000, cancellationToken);
                while (!bootMessage.Token.IsCancellationRequested)
                {
                    var response = await PortReadStringAsync.ReadStringAsync(port, bootMessage.Token)
                        .ConfigureAwait(false);

                    if (response == null)
                    {
                        continue;
                    }

                    // Output can arrive in pieces, so both checks run on the accumulated text;
                    // CCCC anywhere in it ends the operation with Ok.
                    result += response;

                    // FMB devices immediately enter boot mode once they receive the command, should wait for result
                    if (result.Contains("CCCC"))
                    {
                        return Result.Ok;
                    }

                    if (!result.Contains(StartLocalBootloader))
                    {
                        continue;
                    }

                    // Devices starting the local bootloader require port to reopen after receiving the command

                    await PortCloseAsync.CloseAsync(port, cancellationToken).ConfigureAwait(false);
                    await Task.Delay(10000, cancellationToken).ConfigureAwait(false);
                    await PortOpenAsync.OpenAsync(port, cancellationToken).ConfigureAwait(false);
                    // After the reopen, leaving the read loop hands over to the final CCCC read
                    // below. If 10 s pass without the bootloader message, that read is reached
                    // without reopening the port.
                    break;
                }
            }
            else
            {
                await PortCloseAsync.CloseAsync(port, cancellationToken).ConfigureAwait(false);
                await Task.Delay(10000, cancellationToken).ConfigureAwait(false);
                await PortOpenAsync.OpenAsync(port, cancellationToken).ConfigureAwait(false);
            }

            using var cancellation = TimeCancellation.FromMilliseconds(10000, cancellationToken);

            // The body runs once: it returns Ok on a match or breaks to start the next attempt, so
            // a null or failed match counts as a failed try.
            while (true)
            {
                var response = await PortReadRegexAsync.ReadRegexAsync(port, Regex, cancellation.Token)
                    .ConfigureAwait(false);

                if (response?.Success ?? false)
                {
                    return Result.Ok;
                }

                break;
            }
        }

        return Result.Timeout;
    }

    private static async Task<bool> EnterBootMode(IPort handler, CancellationToken cancellationToken)
    {
        // Returns whether the write succeeded. TSM gets its own reset command and every other type
        // the UART boot command, each with a 10000 ms write timeout.
        return handler.DeviceType switch
        {
            DeviceType.TSM => await handler.WriteStringAsync("$SMRST,0,AAEE\r\n", 10000, cancellationToken).ConfigureAwait(false),
            _ => await handler.WriteStringAsync(".run_uart_boot_mode\r\n", 10000, cancellationToken).ConfigureAwait(false),
        };
    }
}
