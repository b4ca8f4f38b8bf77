namespace Jalterex.FirmwareUpdater;

/// <summary>
/// The reply a transmitted packet must receive to count as delivered.
/// </summary>
internal enum PacketOperationResult
{
    Ack,
    AckWithC,
}
