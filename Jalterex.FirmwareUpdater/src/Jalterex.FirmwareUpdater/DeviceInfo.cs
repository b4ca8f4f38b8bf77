/*
 * Reads a device's type and firmware version, then its IMEI, over a port. When the port reports a
 * TSM device it uses TSM-specific commands, and generic ones otherwise. Both reads share one
 * time-limited cancellation, and the result is Device.Empty unless both succeed.
 */
namespace Jalterex.FirmwareUpdater;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Provides operation to read device type, firmware version and IMEI.
/// </summary>
internal sealed class DeviceInfoOperation : Operation<Device>
{
    /// <summary>
    /// Created on first read of Default and reused after that; the private constructor makes
    /// Default the only way to get an instance.
    /// </summary>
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
        // A timeout of zero or less falls back to 5000 ms, so a timeout of 0 allows 5 s; the same
        // cancellation object is passed to both detection steps.
        using var cancellation = TimeCancellation.FromMilliseconds(timeout > 0 ? timeout : 5000, cancellationToken);

        var (found, type, version) = await DetectVersion(port, cancellation).ConfigureAwait(false);
        if (!found)
        {
            return Device.Empty;
        }

        // Only reached when the version was found; the created device takes its type from version
        // detection, not from the port.
        var (hasImei, imei) = await DetectImei(port, cancellation).ConfigureAwait(false);

        return hasImei
            ? Device.Create(type, imei, version)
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

    private static Task<(bool Value, DeviceType Type, string? Version)> DetectVersion(IPort handler, TimeCancellation cancellation)
    {
        return handler.DeviceType switch
        {
            DeviceType.TSM => TryGetTsmVersionCommand.TryGetVersion(handler, cancellation.Token),
            _ => TryGetVersionCommand.TryGetVersion(handler, cancellation.Token),
        };
    }
}
