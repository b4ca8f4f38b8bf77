namespace Jalterex.FirmwareUpdater;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Provides operation to read device type, name and IMEI.
/// </summary>
internal sealed class DeviceInfoOperation : Operation<Device>
{
    private static DeviceInfoOperation? _default;

    private DeviceInfoOperation()
    {
    }

    /// <summary>
    /// Gets default <see cref="DeviceInfoOperation"/> instance.
    /// </summary>
    public static DeviceInfoOperation Default => _default ??= new DeviceInfoOperation();

    /// <inheritdoc />
    public override async Task<Device> TryExecute(IPort port, int timeout, CancellationToken cancellationToken)
    {
        using var cancellation = TimeCancellation.FromMilliseconds(timeout > 0 ? timeout : 5000, cancellationToken);

        var (version, type, name) = await DetectVersion(port, cancellation).ConfigureAwait(false);
        if (!version)
        {
            return Device.Empty;
        }

        var (imei, imeiValue) = await DetectImei(port, cancellation).ConfigureAwait(false);

        return imei
            ? Device.Create(type, imeiValue, name)
            : Device.Empty;
    }

    private static Task<(bool Value, string Result)> DetectImei(IPort handler, TimeCancellation cancellation)
    {
        return handler.DeviceType switch
        {
            DeviceType.TSM => TryGetTsmImeiCommand.TryGetImei(handler, cancellation.Token),
            _ => TryGetImeiCommand.TryGetImei(handler, cancellation.Token),
        };
    }

    private static Task<(bool Value, DeviceType Type, string? Name)> DetectVersion(IPort handler, TimeCancellation cancellation)
    {
        return handler.DeviceType switch
        {
            DeviceType.TSM => TryGetTsmVersionCommand.TryGetVersion(handler, cancellation.Token),
            _ => TryGetVersionCommand.TryGetVersion(handler, cancellation.Token),
        };
    }
}
