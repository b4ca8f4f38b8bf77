/*
 * Holds a transfer acknowledgement as two integers stored as given; PacketNumberToResend is only
 * meaningful alongside return code 2.
 */
namespace UI.Core.Communication.Models.FileManagement
{
    // ReturnCode: 0 = packets received, 1 = file received, 2 = resend PacketNumberToResend, 3 = data error.
    public sealed class FileDataAckNackInfo
    {
        public FileDataAckNackInfo(int returnCode, int packetNumberToResend)
        {
            ReturnCode = returnCode;
            PacketNumberToResend = packetNumberToResend;
        }

        public int ReturnCode { get; }

        public int PacketNumberToResend { get; }
    }
}
