/*
 * Pairs an upload request with the number and size of the packets that follow it.
 * CertificatesUtils fills it with ceil(size / 512) packets of 512 bytes.
 */
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Helpers
{
    public sealed class UploadNotification
    {
        public UploadNotification(FileManagement commandParameters, uint expectedDataPackets, int payloadChunkSize)
        {
            CommandParameters = commandParameters;
            ExpectedDataPackets = expectedDataPackets;
            PayloadChunkSize = payloadChunkSize;
        }

        public FileManagement CommandParameters { get; }

        public uint ExpectedDataPackets { get; }

        public int PayloadChunkSize { get; }
    }
}
