using System;

namespace Jalterex.FirmwareUpdater.Events
{
    public class FlashOperationEventArgs : EventArgs
    {
        public FlashOperationEventArgs(FlashOperationState state) => State = state;

        public FlashOperationState State { get; }
    }
}
