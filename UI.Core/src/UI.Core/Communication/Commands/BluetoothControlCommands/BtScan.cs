namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    public enum BtScan
    {
        GetScanState = 0,
        StartScan = 1,
        StopScan = 2,
        EnableDiscoverable = 3
    }
}
