/*
 * Flashes a firmware file and its frame container to a device through a port. A false result from
 * the flash operation becomes FlashOperationFailedException, and the port is closed whether
 * flashing succeeded or failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.FirmwareUpdater.Events;

namespace Jalterex.FirmwareUpdater
{
    public static class FlashAsyncOperator
    {
        public static async Task FlashAsync(this IPort port, String filename, FrameContainer container, FlashOperationEvents events, int timeout = -1, CancellationToken cancellationToken = default(CancellationToken))
        {
            Exception exception = null;
            try
            {
                if (!await port.ExecuteAsync(new FlashOperation(filename, container, events), timeout, cancellationToken).ConfigureAwait(false))
                    throw new FlashOperationFailedException();
            }
            catch(Exception ex)
            {
                exception = ex;
            }

            // Closing uses no token, so cancellation cannot skip it; the saved error is rethrown
            // afterward.
            await port.CloseAsync(CancellationToken.None).ConfigureAwait(false);

            if (exception != null)
                throw exception;
        }
    }
}
