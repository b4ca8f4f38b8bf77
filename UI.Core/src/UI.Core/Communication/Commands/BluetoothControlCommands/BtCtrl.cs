namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    public enum BtCtrl
    {
        GetDiscovered = 0,
        GetPaired = 1,
        ClearAllPaired = 2,
        ClearPairedByAddress = 3
    }
}
