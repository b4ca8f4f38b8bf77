namespace Jalterex.FirmwareUpdater.Events
{
    public sealed class FlashOperationProgressEventArgs : FlashOperationEventArgs
    {
        public FlashOperationProgressEventArgs(FlashOperationState state, int index, int count) : base(state)
        {
            Index = index;
            Count = count;
        }

        public int Index { get; }

        public int Count { get; }
    }
}
