/*
 * Names the two-byte advanced command ids, grouped by the high digit of their low byte: 0x010x
 * status and info, 0x011x sensors, 0x012x resets, 0x013x records, 0x014x accelerometer, 0x015x
 * BLE, 0x017x file transfer.
 */
namespace UI.Core.Helpers.Enums.AdvancedCommand
{
    // Command id of an advanced frame (bytes 8-9, big-endian); the device answers with a ResponseId of the same value unless noted there.
    public enum CommandId : ushort
    {
        GetStatusData = 0x0101,
        RequestIoInfo = 0x0102,
        RequestObdInfo = 0x0103,
        RequestLvcanInfo = 0x0104,
        ReadFirmwareOperation = 0x0105,
        RequestLlsFuelIds = 0x0111,
        RequestDallasTemperatureIds = 0x0112,
        RequestSensorConfiguration = 0x0113,
        SetSensorConfiguration = 0x0114,
        FormatMicroSD = 0x0121,
        ResetSentData = 0x0122,
        ResetReceivedData = 0x0123,
        ResetSentSmsCount = 0x0124,
        ResetReceivedSmsCount = 0x0125,
        GetReacordCount = 0x0131,
        GetRecords = 0x0132,
        ConfirmRecord = 0x0133,
        StartAcc = 0x0141,
        StopAcc = 0x0142,
        GetAccReport = 0x0143,
        BleDiscover = 0x0151,
        BleServicesRead = 0x0152,
        BleServicesReadV2 = 0x0153,
        SetDout = 0x0161,
        FileManagement = 0x0171,
        /// <summary>
        /// FileManage and FileManagementRequest are aliases with the value 0x0171, so they compare
        /// equal to FileManagement, and Enum.ToString may print any of the three names.
        /// </summary>
        FileManage = FileManagement,
        FileManagementRequest = FileManagement,
        FileDataPacket = 0x0174,
        FileRepeat = 0x0175,
        GetDownloadFile = 0x0176,
        ReadAmdProperties = 0x0181
    }
}
