/*
 * Reads a device's identity over a port. It opens the port, runs the default device-info
 * operation, and rejects a result lacking version text, an IMEI or a known type. The port is
 * closed before the device is returned or the captured error is rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    public static class DeviceInfoAsyncOperator
    {
        public static async Task<Device> DeviceInfoAsync(this IPort port, int timeout = -1, CancellationToken cancellationToken = default(CancellationToken))
        {
            Device device = null;
            Exception exception = null;

            try
            {
                // A failed open becomes an exception, so it takes the same close-then-rethrow path
                // as other failures.
                if (!await port.OpenAsync(1000, cancellationToken).ConfigureAwait(false))
                    throw new Exception("Unable to get device info");

                device = await DeviceInfoOperation.Default.TryExecute(port, timeout, cancellationToken).ConfigureAwait(false);
                if (string.IsNullOrEmpty(device.VersionText) || string.IsNullOrEmpty(device.IMEI) || device.Type == DeviceType.Unknown)
                    throw new DeviceNotConnectedException();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Runs after success and failure alike, with no token, so a cancelled caller token
            // cannot stop the port from closing.
            await port.CloseAsync(CancellationToken.None).ConfigureAwait(false);

            if (exception != null)
                throw exception;

            return device;
        }
    }

    public sealed class DeviceNotConnectedException : Exception
    {
        public DeviceNotConnectedException() : base("The device has not been connected.") { }
    }
}
