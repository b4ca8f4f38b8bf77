/*
 * Holds the status and the retries left that were parsed from a SIM PIN operation answer. Both are
 * fixed at construction.
 */
namespace UI.Core.Communication
{
    public sealed class SimOperationInfo
    {
        public SimOperationInfo(int status, int retriesLeft)
        {
            Status = status;
            RetriesLeft = retriesLeft;
        }

        // 0: done; otherwise the device's error code.
        public int Status { get; }

        public int RetriesLeft { get; }

        public override string ToString() => $"status {Status}, retries left {RetriesLeft}";
    }
}
