/*
 * Enumerates update stages; with no explicit values they are numbered 0 to 6 in declared order.
 */
namespace UI.Core.Communication.Events
{
    public enum FirmwareUpdateState
    {
        Initializing,
        UartMode,
        TransmittionStart,
        Transmiting,
        TransmittionEnd,
        Rebooting,
        Reconnected
    }
}
