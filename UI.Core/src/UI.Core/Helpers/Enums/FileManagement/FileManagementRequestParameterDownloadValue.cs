namespace UI.Core.Helpers.Enums.FileManagement
{
    // Value of the Download parameter: 1 asks for the capture dump file list (ConnectionManager.GetCaptureDump), these ask for a certificate's path.
    public enum FileManagementRequestParameterDownloadValue : byte
    {
        /// <summary>
        /// Starts at 2 because 1 is the capture dump list request.
        /// </summary>
        RootCertificate = 2,
        DeviceCertificate = 3,
        DevicePrivateKey = 4
    }
}
