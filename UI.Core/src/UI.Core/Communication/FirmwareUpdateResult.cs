/*
 * Represents an update outcome as a string tag. The constructor is private, so only the static
 * factories create instances, and each factory stores its own name as State.
 */
namespace UI.Core.Communication
{
    public sealed class FirmwareUpdateResult
    {
        /// <summary>
        /// Equality is not overridden, so two calls to the same factory give distinct objects;
        /// compare State, not references.
        /// </summary>
        private FirmwareUpdateResult(string state) => State = state;

        public string State { get; }

        public override string ToString() => State;

        /// <summary>
        /// nameof ties the tag to the method name: Ok().State and Ok().ToString() both give "Ok".
        /// Renaming a factory therefore changes the text callers see.
        /// </summary>
        public static FirmwareUpdateResult Ok() => new FirmwareUpdateResult(nameof(Ok));

        public static FirmwareUpdateResult Cancelled() => new FirmwareUpdateResult(nameof(Cancelled));

        public static FirmwareUpdateResult UpdateFailed() => new FirmwareUpdateResult(nameof(UpdateFailed));

        public static FirmwareUpdateResult InvalidFw() => new FirmwareUpdateResult(nameof(InvalidFw));

        public static FirmwareUpdateResult InvalidImei() => new FirmwareUpdateResult(nameof(InvalidImei));

        public static FirmwareUpdateResult FwNotMatch() => new FirmwareUpdateResult(nameof(FwNotMatch));

        public static FirmwareUpdateResult FwUpdateMustBeExtended() => new FirmwareUpdateResult(nameof(FwUpdateMustBeExtended));

        public static FirmwareUpdateResult NotAcceptedVersion() => new FirmwareUpdateResult(nameof(NotAcceptedVersion));

        public static FirmwareUpdateResult NotAcceptedDeviceId() => new FirmwareUpdateResult(nameof(NotAcceptedDeviceId));

        public static FirmwareUpdateResult NotAcceptedSpecId() => new FirmwareUpdateResult(nameof(NotAcceptedSpecId));

        public static FirmwareUpdateResult NotAcceptedUnknown() => new FirmwareUpdateResult(nameof(NotAcceptedUnknown));
    }
}
