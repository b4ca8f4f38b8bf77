/*
 * Five transfer stages, numbered 0 to 4 in declaration order.
 */
namespace UI.Core.Helpers.Enums
{
    public enum TransmissionState
    {
        Open,
        Transmit,
        Download,
        Receive,
        Close
    }
}
