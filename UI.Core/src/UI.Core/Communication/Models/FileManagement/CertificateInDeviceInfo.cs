/*
 * Read-only pairing of a certificate file name with its download type. ToString renders the type
 * first, then a colon and the name.
 */
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class CertificateInDeviceInfo
    {
        public CertificateInDeviceInfo(string fileName, FileManagementRequestParameterDownloadValue type)
        {
            FileName = fileName;
            Type = type;
        }

        public string FileName { get; }

        public FileManagementRequestParameterDownloadValue Type { get; }

        public override string ToString() => $"{Type}: {FileName}";
    }
}
