/*
 * Byte codes of file operations; RemoveFile is an alias of DeleteFile, value 3.
 */
namespace UI.Core.Helpers.Enums.FileManagement
{
    public enum FileManagementCommand : byte
    {
        DownloadFile = 1,
        UploadFile = 2,
        DeleteFile = 3,
        RemoveFile = DeleteFile
    }
}
