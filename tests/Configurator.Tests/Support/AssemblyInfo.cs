using Xunit;

// The Bluetooth stand-in reads one process-wide setting (BLUETOOTH_STANDIN), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
