using System;

namespace Jalterex.FirmwareUpdater.Events
{
    public sealed class FlashOperationFailedEventArgs : FlashOperationEventArgs
    {
        public FlashOperationFailedEventArgs(FlashOperationState state, Exception error) : base(state) => Error = error;

        // The exception that made the stage fail; null when the stage just reported failure.
        public Exception Error { get; }
    }
}
