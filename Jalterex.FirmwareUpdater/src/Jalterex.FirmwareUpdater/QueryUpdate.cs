namespace Jalterex.FirmwareUpdater;

using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;

// Asks the device whether it accepts the container (its format version, device id and specification id).
internal sealed class QueryUpdateOperation : Operation<QueryUpdateOperation.Result>
{
    public enum Result
    {
        Ok,
        Timeout,
        WrongDeviceId,
        WrongVersion,
        WrongSpecId,
        Error,
    }

    /// <summary>
    /// The result word is lowercase letters and underscores, ended by a carriage return.
    /// </summary>
    private static readonly Regex Regex = new(@"query_update:(?<Result>[a-z_]+)\r", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private readonly FrameContainer _container;

    public QueryUpdateOperation(FrameContainer container)
    {
        _container = container;
    }

    public override async Task<Result> TryExecute(IPort port, int timeout, CancellationToken cancellationToken)
    {
        // A port that cannot be opened reports Error, not Timeout.
        if (!await PortOpenAsync.OpenAsync(port, cancellationToken).ConfigureAwait(false))
        {
            return Result.Error;
        }

        // A zero or negative timeout falls back to 5000 ms. The caller's token still cancels
        // sooner.
        using var cancellation = TimeCancellation.FromMilliseconds(timeout > 0 ? timeout : 5000, cancellationToken);

        // A missing device id or spec id is sent as 0.
        var command = $".query_update:{_container.Version},{_container.DeviceId ?? 0},{_container.SpecId ?? 0}\r\n";
        var match = await port.ExecuteAsync(command, Regex, cancellation.Token).ConfigureAwait(false);
        if (match == null)
        {
            // A missing reply caused by the caller's cancellation throws. Only the time limit
            // gives Timeout.
            cancellationToken.ThrowIfCancellationRequested();
            return Result.Timeout;
        }

        // Any result word not listed maps to Error.
        return match.Groups["Result"].Value switch
        {
            "ok" => Result.Ok,
            "wrong_device_id" => Result.WrongDeviceId,
            "wrong_version" => Result.WrongVersion,
            "wrong_spec_id" => Result.WrongSpecId,
            _ => Result.Error,
        };
    }
}
