namespace Jalterex.FirmwareUpdater;

using System.Threading;
using System.Threading.Tasks;

internal sealed class TransmitEndOfTransmissionOperation : Operation<bool>
{
    /// <summary>
    /// The NAK to the first EOT makes SendAsync send it again, and that resend uses one retry.
    /// </summary>
    private static readonly byte[] Eot = { 0x04 };

    // The receiver answers the first EOT with NAK, the repeated one with ACK and 'C' (asking for the closing block).
    public override Task<bool> TryExecute(IPort port, int timeout, CancellationToken cancellationToken) =>
        TransmitPacketOperation.SendAsync(port, Eot, PacketOperationResult.AckWithC, timeout, cancellationToken);
}
