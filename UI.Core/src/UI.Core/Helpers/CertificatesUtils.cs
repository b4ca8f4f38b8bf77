/*
 * Builds file-management requests. A download request carries a single byte that picks the wanted
 * file. An upload notification announces a local file's name, size and chunk size, together with
 * the number of packets that will follow. Both methods return tasks that are already completed.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Helpers
{
    // Upload notification: UploadFile with RequestingPath = file name, FileSize (uint), ChunkSize (ushort); the file then goes out in ChunkSize packets.
    public static class CertificatesUtils
    {
        /// <summary>
        /// Sent to the device as the ChunkSize parameter and also used to count packets, so the two
        /// always agree.
        /// </summary>
        private const ushort ChunkSize = 512;

        public static Task<FileManagement> GenerateDownloadRequestParameters(FileManagementRequestParameterDownloadValue value) =>
            Task.FromResult(new FileManagement(FileManagementCommand.DownloadFile,
                new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create((byte)value))));

        public static Task<Result<UploadNotification>> GenerateUploadNotificationParameters(string filePath, CancellationToken cancellationToken)
        {
            var file = new FileInfo(filePath);
            // Cancellation, a missing file or an empty file gives a failed Result instead of an
            // exception.
            if (cancellationToken.IsCancellationRequested || !file.Exists || file.Length == 0)
                return Task.FromResult(Result.Fail<UploadNotification>($"Cannot upload '{filePath}': missing or empty file"));

            var parameters = new FileManagement(FileManagementCommand.UploadFile,
                new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(file.Name)),
                new FileManagementParameter(FileManagementRequestParameter.FileSize, FileManagementParameterValue<uint>.Create((uint)file.Length)),
                new FileManagementParameter(FileManagementRequestParameter.ChunkSize, FileManagementParameterValue<ushort>.Create(ChunkSize)));
            // The packet count rounds up, so a 1300-byte file gives (1300 + 511) / 512 = 3
            // packets.
            return Task.FromResult(Result.Ok(new UploadNotification(parameters, (uint)((file.Length + ChunkSize - 1) / ChunkSize), ChunkSize)));
        }
    }
}
