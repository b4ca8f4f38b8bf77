/*
 * Holds upload parameters: the expected packet count, the payload bytes per chunk and the number
 * of packets before an acknowledgement, all stored as given.
 */
namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class FileUploadInfo
    {
        public FileUploadInfo(uint expectedDataPackets, int payloadChunkSize, int numberOfPacketsBeforeAck)
        {
            ExpectedDataPackets = expectedDataPackets;
            PayloadChunkSize = payloadChunkSize;
            NumberOfPacketsBeforeAck = numberOfPacketsBeforeAck;
        }

        public uint ExpectedDataPackets { get; }

        public int PayloadChunkSize { get; }

        public int NumberOfPacketsBeforeAck { get; }
    }
}
