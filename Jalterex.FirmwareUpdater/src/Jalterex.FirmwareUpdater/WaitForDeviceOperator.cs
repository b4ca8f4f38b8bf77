using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    internal static class WaitForDeviceOperator
    {
        /// <summary>
        /// 60 s covers the whole wait, across every retry.
        /// </summary>
        private const int WaitTimeout = 60000;

        // Waits until the port is there and a device answers on it (the given device: the one with its IMEI); null when none came in time; a cancelled wait throws.
        public static async Task<Device> WaitForDeviceAsync(IPort port, Device device, CancellationToken cancellationToken)
        {
            using (var cancellation = TimeCancellation.FromMilliseconds(WaitTimeout, cancellationToken))
            {
                var token = cancellation.Token;
                while (!token.IsCancellationRequested)
                {
                    // Cancellation inside a pass is swallowed here. The loop condition then ends
                    // the wait.
                    try
                    {
                        if (await port.WaitForArrivalAsync(token).ConfigureAwait(false) && await PortOpenAsync.OpenAsync(port, token).ConfigureAwait(false))
                        {
                            var found = await DeviceInfoOperation.Default.TryExecute(port, -1, token).ConfigureAwait(false);
                            // Accepts only a known device type that has an IMEI. When a device is
                            // given, the IMEI must equal its IMEI.
                            if (found.Type != DeviceType.Unknown && !string.IsNullOrEmpty(found.IMEI) && (device == null || found.IMEI == device.IMEI))
                                return found;
                        }

                        // Closed before each retry so the next pass reopens it. None lets the
                        // close run even after time ran out.
                        await port.CloseAsync(CancellationToken.None).ConfigureAwait(false);
                        await Task.Delay(1000, token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                // The caller's cancellation throws. Only the time limit gives null.
                cancellationToken.ThrowIfCancellationRequested();
                return null;
            }
        }
    }
}
