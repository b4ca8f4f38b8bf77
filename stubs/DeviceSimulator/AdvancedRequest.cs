// Stand-in for the device (a vehicle tracker): one advanced command it received
// ([protocol id 4][request id 4][command id 2 BE][payload length 2 BE][payload][CRC-16/XMODEM 2 BE]).
namespace DeviceSimulator
{
    public sealed record AdvancedRequest(byte[] Frame, ushort CommandId, byte[] Payload);
}
