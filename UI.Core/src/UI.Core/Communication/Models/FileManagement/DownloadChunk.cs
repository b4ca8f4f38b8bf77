/*
 * One numbered block of downloaded bytes. DownloadItem.AddChunk keys by Number, so a repeated
 * number replaces the earlier data.
 */
namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class DownloadChunk
    {
        public DownloadChunk(uint number, byte[] data)
        {
            Number = number;
            Data = data;
        }

        public uint Number { get; }

        public byte[] Data { get; }
    }
}
