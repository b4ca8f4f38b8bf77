namespace Jalterex.FirmwareUpdater.Events
{
    public enum FlashOperationState
    {
        Started,
        OpenPort,
        CreatePackets,
        EnterBootMode,
        Header,
        Transmit,
        EndOfTransmission,
        LastPacket,
        ClosePort,
        WaitForRestart,
        Finished,
    }
}
