/*
 * Declares the operations a device connection offers: connecting, device info, configuration,
 * records, security keyword, status, Bluetooth, capture, file transfer and output toggles. Apart
 * from the two Update members, every method is asynchronous and takes a CancellationToken. Every
 * one of them except LockAsync reports through a Jalterex.Functional Result, so callers check for
 * failure before reading a value. LockAsync instead returns a LinkGuard holding a semaphore count
 * until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Conventions;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Interfaces
{
    public interface IConnectionManager
    {
        /// <summary>
        /// Synchronous and tokenless, unlike the rest of the interface, and returns nothing to
        /// check.
        /// </summary>
        void UpdateProtocolVersion(int protocolVersion);

        void UpdateStatusProtocolFeatures(int statusProtocolFeatures);

        /// <summary>
        /// Dispose the returned guard to give its semaphore count back; LinkGuard releases only on
        /// its first Dispose, so disposing twice is harmless.
        /// </summary>
        Task<LinkGuard> LockAsync(CancellationToken cancellationToken);

        Task<Result> Connect(string target, CancellationToken cancellationToken);

        Task<Result> Disconnect(string target, CancellationToken cancellationToken);

        Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken);

        /// <summary>
        /// Unlike GetDeviceInfo, this names the target explicitly.
        /// </summary>
        Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> ReadConfiguration(CancellationToken cancellationToken);

        /// <summary>
        /// Keys are integer property ids and values are boxed objects; the signature puts no type
        /// on any key's value.
        /// </summary>
        Task<Result> WriteStoreConfigurationAsync(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken);

        Task<Result> ResetToDefault(CancellationToken cancellationToken);

        Task<Result> ReadRecords(string imei, FileInfo fileInfo, CancellationToken cancellationToken);

        Task<Result> RebootDevice(CancellationToken cancellationToken);

        /// <summary>
        /// Port and both PIN strings are passed as plain text, and the operation kind comes from
        /// SimPinOperationCode.
        /// </summary>
        Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken);

        /// <summary>
        /// Overload that adds a target and a disableLog flag; the other overload takes only the
        /// token.
        /// </summary>
        Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the code as a string, which UnlockDevice then takes as its argument.
        /// </summary>
        Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken);

        /// <summary>
        /// These four status calls return ResponseValue lists, the type
        /// AdvancedResponseValue.Decode yields when a status payload is decoded with an
        /// AdvancedAssembly table.
        /// </summary>
        Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetIoDeviceStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetObdDeviceStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetLvcanDeviceStatus(CancellationToken cancellationToken);

        /// <summary>
        /// Returns raw sensor id bytes chosen by SensorType, leaving their layout to the caller.
        /// </summary>
        Task<Result<byte[]>> GetSensorIds(SensorType sensorType, CancellationToken cancellationToken);

        Task<Result> FormatMicroSd(CancellationToken cancellationToken);

        Task<Result> ResetSentData(CancellationToken cancellationToken);

        Task<Result> ResetReceivedData(CancellationToken cancellationToken);

        Task<Result> ResetSentSms(CancellationToken cancellationToken);

        Task<Result> ResetReceivedSms(CancellationToken cancellationToken);

        /// <summary>
        /// All Bluetooth control members share the BluetoothControlInfo result type whatever the
        /// action.
        /// </summary>
        Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StartScanAsync(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StopScanAsync(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetScanStateAsync(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetDiscoveredDevices(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairedDevicesAsync(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StartPairingAsync(string address, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairingStatusAsync(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> EnterPinAsync(string pin, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> ClearPairedDevicesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Along with ReadBleServicesAsync, this is one of the two members that give the token a
        /// default, so it can be omitted here.
        /// </summary>
        Task<Result<BluetoothControlInfo>> ClearPairedDeviceByAddressAsync(string address, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the same list type that BleDiscoverResponse.GetValues builds.
        /// </summary>
        Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> ReadBleServicesAsync(byte[] address, CancellationToken cancellationToken = default);

        /// <summary>
        /// Here, in ReadDownloadDataChunks and in StartAccAsync the cancellation token comes before
        /// the other argument, so positional calls must follow that order.
        /// </summary>
        Task<Result<StringBuilder>> CaptureLogAsync(CancellationToken cancellationToken, TimeSpan logCaptureTimeout);

        Task<Result<FileDumpStructure>> GetCaptureDump(CancellationToken cancellationToken);

        /// <summary>
        /// The returned DownloadItem has IsValid, which requires every chunk, the announced size
        /// and a matching CRC before FileBytes can be trusted as the whole file.
        /// </summary>
        Task<Result<DownloadItem>> ReadDownloadDataChunks(string filePath, CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses);

        Task<Result> DownloadFileControl(bool isSuccess, CancellationToken cancellationToken);

        Task<Result> StartAccAsync(CancellationToken cancellationToken, int accCaptureTime);

        Task<Result> StopCaptureAcc(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the list type that AccResultParser.GetValue produces.
        /// </summary>
        Task<Result<List<AccResult>>> GetAccReportAsync(CancellationToken cancellationToken);

        Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken);

        Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken);

        Task<Result<List<CertificateInDeviceInfo>>> GetCertificatesInDevice(CancellationToken cancellationToken);

        Task<Result<FileUploadInfo>> GetFileUploadInfo(string filePath, CancellationToken cancellationToken);

        /// <summary>
        /// uploadInfo has the type GetFileUploadInfo returns, carrying the packet count, chunk size
        /// and packets per acknowledgement.
        /// </summary>
        Task<Result> UploadWithProgress(byte[] fileBytes, FileUploadInfo uploadInfo, CancellationToken cancellationToken);

        Task<Result> DeleteRemoveFile(string path, CancellationToken cancellationToken);
    }
}
