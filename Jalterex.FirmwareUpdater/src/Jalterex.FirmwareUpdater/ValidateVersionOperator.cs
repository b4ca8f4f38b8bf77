/*
 * Checks whether a firmware container may be installed on a device, throwing
 * ValidateVersionException with a specific error on the first rule that fails. The IMEI list,
 * firmware list and compatibility checks are local and run first. Only FMB devices at version 1.2
 * or later then run a query-update operation on the port. That result is mapped to an error, after
 * which the port is closed and any captured error rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;

namespace Jalterex.FirmwareUpdater
{
    public static class ValidateVersionOperator
    {
        private static readonly Version V12 = new Version(1, 2);
        private static readonly Version V20 = new Version(2, 0);
        private static readonly Version V30 = new Version(3, 0);

        public static async Task ValidateVersionAsync(this IPort port, Device device, FrameContainer container, int timeout = -1, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!container.IsImeiAllowed(device.IMEI))
                throw new ValidateVersionException(ValidateVersionError.NotAllowedImei);

            if (!container.IsFirmwareAllowed(device))
                throw new ValidateVersionException(ValidateVersionError.NotAllowedVersion);

            if (!container.IsFirmwareCompatible(device))
                throw new ValidateVersionException(ValidateVersionError.NotCompatible);

            Exception exception = null;

            // Other devices, and FMB devices below 1.2, finish after the local checks without
            // using or closing the port.
            if (device.Type == DeviceType.FMB && device.Version >= V12)
            {
                try
                {
                    var result = await port.ExecuteAsync(new QueryUpdateOperation(container), timeout, cancellationToken).ConfigureAwait(false);

                    switch(result)
                    {
                        case QueryUpdateOperation.Result.Ok: break;
                        case QueryUpdateOperation.Result.Timeout: throw new ValidateVersionException(ValidateVersionError.Timeout);
                        case QueryUpdateOperation.Result.WrongDeviceId: throw new ValidateVersionException(ValidateVersionError.WrongDeviceId);
                        case QueryUpdateOperation.Result.WrongVersion: throw new ValidateVersionException(ValidateVersionError.WrongVersion);
                        case QueryUpdateOperation.Result.WrongSpecId: throw new ValidateVersionException(ValidateVersionError.WrongSpecId);
                        default: throw new ValidateVersionException(ValidateVersionError.Error);
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                await port.CloseAsync();

                if (exception != null)
                    throw exception;
            }
        }

        /// <summary>
        /// An empty firmware list allows every version; otherwise the device's version text must
        /// appear exactly.
        /// </summary>
        private static bool IsFirmwareAllowed(this FrameContainer container, Device device) => container.Firmwares.Count == 0 || container.Firmwares.Contains(device.VersionText);

        private static bool IsFirmwareCompatible(this FrameContainer container, Device device)
        {
            // Non-FMB devices always pass this check.
            if (device.Type != DeviceType.FMB)
                return true;

            var version = device.Version;

            // Example: an FMB device at 1.1 accepts a container only if the container's version is
            // below 2.0.
            if (version < V12)
                return container.Version < V20;

            // From 1.2 on, a missing or zero device id rejects the container. A device at 2.5 also
            // needs a missing or zero spec id, while 3.0 and later accept the container.
            if ((container.DeviceId ?? 0) == 0)
                return false;

            if (version < V30)
                return (container.SpecId ?? 0) == 0;

            return true;
        }
    }

    public enum ValidateVersionError
    {
        WrongVersion,
        WrongDeviceId,
        WrongSpecId,
        NotAllowedImei,
        NotAllowedVersion,
        NotCompatible,
        Timeout,
        Error
    }

    public sealed class ValidateVersionException : Exception
    {
        public ValidateVersionException(ValidateVersionError error) : base($"Validataion failed with error: {error}") => Error = error;

        public ValidateVersionError Error { get; }
    }
}
