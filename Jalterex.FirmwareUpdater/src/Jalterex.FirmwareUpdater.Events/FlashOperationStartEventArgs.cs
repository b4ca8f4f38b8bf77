namespace Jalterex.FirmwareUpdater.Events
{
    public sealed class FlashOperationStartEventArgs : FlashOperationEventArgs
    {
        public FlashOperationStartEventArgs(FlashOperationState state) : base(state) { }
    }
}
