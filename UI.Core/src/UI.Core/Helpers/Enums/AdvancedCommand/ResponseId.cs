namespace UI.Core.Helpers.Enums.AdvancedCommand
{
    // Response id of an advanced answer (bytes 8-9, big-endian): an answer to command X carries id X (the echo) unless it is one of the ids below.
    public enum ResponseId : ushort
    {
        NoResponse = 0x0000,
        /// <summary>
        /// Bound to the CommandId values, so changing a command id changes its response id too.
        /// </summary>
        AccReport = CommandId.GetAccReport,
        /// <summary>
        /// These two names share 0x0171, as do the two below at 0x0174. Match on the value, not on
        /// the name ToString returns.
        /// </summary>
        FileManagementAck = CommandId.FileManagement,
        FileManagementRequestResponse = CommandId.FileManagement,
        FileDataPacket = CommandId.FileDataPacket,
        FileData = CommandId.FileDataPacket,
        Ack = 0x8000,
        RecordsCount = 0x8001,
        Records = 0x8002,
        InvalidCrcError = 0xFFFE,
        Error = 0xFFFF
    }
}
