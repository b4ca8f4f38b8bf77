/*
 * Byte tags that name each parameter inside a file-management request.
 */
namespace UI.Core.Helpers.Enums.FileManagement
{
    public enum FileManagementRequestParameter : byte
    {
        RequestingPath = 1,
        Download = 2,
        FileSize = 3,
        ChunkSize = 4
    }
}
