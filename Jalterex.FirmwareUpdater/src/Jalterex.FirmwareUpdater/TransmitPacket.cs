namespace Jalterex.FirmwareUpdater;

using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;

internal sealed class TransmitPacketOperation : Operation<bool>
{
    private const byte Ack = 0x06, Nak = 0x15, Can = 0x18, C = (byte)'C';
    /// <summary>
    /// Retries limits how many times the packet is written. ReplyTimeout (ms) applies to each reply
    /// byte when the caller gives no positive timeout.
    /// </summary>
    private const int Retries = 10, ReplyTimeout = 10000;

    private readonly PacketBuffer _packet;
    private readonly PacketOperationResult _expected;

    public TransmitPacketOperation(PacketBuffer packet, PacketOperationResult expected)
    {
        _packet = packet;
        _expected = expected;
    }

    public override Task<bool> TryExecute(IPort port, int timeout, CancellationToken cancellationToken) =>
        SendAsync(port, _packet.Bytes, _expected, timeout, cancellationToken);

    // Sends the bytes until the receiver acknowledges them (a NAK asks for them again, CAN aborts).
    internal static async Task<bool> SendAsync(IPort port, byte[] bytes, PacketOperationResult expected, int timeout, CancellationToken cancellationToken)
    {
        var reply = new byte[1];

        for (var attempt = 0; attempt < Retries; attempt++)
        {
            if (!await port.WriteAsync(bytes, timeout, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }

            // Once an ACK arrives, a later NAK no longer causes a resend. Bytes are read until the
            // expected reply completes.
            var acked = false;
            while (true)
            {
                // A failed or empty read, or a CAN, ends the transfer with false.
                if (await port.ReadAsync(reply, 0, 1, timeout > 0 ? timeout : ReplyTimeout, cancellationToken).ConfigureAwait(false) <= 0 || reply[0] == Can)
                {
                    return false;
                }

                // A NAK before any ACK means the whole packet is sent again.
                if (reply[0] == Nak && !acked)
                {
                    break;
                }

                acked |= reply[0] == Ack;
                // AckWithC needs a 'C' at or after the ACK. A 'C' seen before any ACK is ignored.
                if (acked && (expected == PacketOperationResult.Ack || reply[0] == C))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
