using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FMB.Portation;
using log4net;
using SerialPortWrapper;
using Jalterex.Firmware;
using Jalterex.FirmwareUpdater;
using Jalterex.FirmwareUpdater.Events;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.CertificateUpload;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Config;
using UI.Core.Device;
using UI.Core.DeviceDataExport;
using UI.Core.Conventions;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Writers;
using Exception = System.Exception;

namespace UI.Core
{
    public sealed class CommandExecutor :
        ViewModel,
        ICommunication,
        IDeviceInfo,
        ISecurity,
        IInternalStatus,
        IBluetoothDiscoverable,
        ICapture,
        IToggle

    {
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);

        private readonly IConnectionManager _serialPortManager = Communication.ConnectionManagers.ConnectionManager.CreateSerial();
        private readonly IConnectionManager _blueToothManager = Communication.ConnectionManagers.ConnectionManager.CreateBlueTooth();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource _cancellationTokenSource;

        public event ReadRecordsEventHandler ReadRecords;

        private bool _isBusy;

        public CommandExecutor()
        {
            DisconnectAsyncCommand = new AsyncCommand(OnDisconnectAsyncCommand);
        }

        public AsyncCommand DisconnectAsyncCommand { get; }

        private CancellationTokenSource LinkCancellationToken(CancellationToken cancellationToken)
        {
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource = new CancellationTokenSource();

            return CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, cancellationToken);
        }

        private Result<IConnectionManager> ConnectionManager(
            bool initialized,
            ConnectionType? connectionType = null)
        {
            var device = _currentDevice;

            ConnectionType Type(ConnectionType? type) => type ?? device.ConnectionType;

            IConnectionManager Get(ConnectionType type)
            {
                switch (type)
                {
                    case ConnectionType.Serial:
                        _serialPortManager.UpdateProtocolVersion(device.ProtocolVersion);
                        _serialPortManager.UpdateStatusProtocolFeatures(device.StatusProtocolFeatures);
                        return _serialPortManager;

                    case ConnectionType.Bluetooth:
                        _blueToothManager.UpdateProtocolVersion(device.ProtocolVersion);
                        _blueToothManager.UpdateStatusProtocolFeatures(device.StatusProtocolFeatures);
                        return _blueToothManager;

                    default:
                        return null;
                }
            }

            var type = Type(connectionType);

            if (initialized)
            {
                if (!device.Initialized)
                    return Result.Fail<IConnectionManager>("Device not connected");
                if (device.ConnectionType != type)
                    return Result.Fail<IConnectionManager>("Invalid connection");
            }

            var manager = Get(type);
            if (manager == null)
                return Result.Fail<IConnectionManager>("Invalid connection");

            return Result.Ok(manager);
        }

        public async Task<Result<List<ResponseValue>>> OnGetInternalStatus(
            CancellationToken cancellationToken)
        {
            await WaitWhileBusy("Error", CancellationToken.None).ConfigureAwait(false);
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetInternalDeviceStatus(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetIoDeviceStatus(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<ResponseValue>>> OnGetObdStatus(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetObdDeviceStatus(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<ResponseValue>>> OnGetLvcanStatus(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetLvcanDeviceStatus(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(
            CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetCertificatesInDevice(cancellationToken))
                .ConfigureAwait(false);
        }

        public async Task<Result> OnFormatMicroSd(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.FormatMicroSd(cancellationToken))
                .ConfigureAwait(false);
        }

        public async Task<Result<DeviceInfo>> OnGetDeviceInfoFromPort(
            string port,
            ConnectionType connectionType,
            CancellationToken cancellationToken)
        {
            return await ConnectionManager(
                    false,
                    connectionType)
                .OnSuccess(x => x.GetDeviceInfoFromPort(port, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> OnConnectAsyncCommand(
            CancellationToken cancellationToken,
            bool ignoreInitialization = false)
        {
            if (!_currentDevice.Initialized && !ignoreInitialization)
                return Result.Fail<DeviceInfo>("Device not connected");

            if (_currentDevice.Connected)
            {
                await OnDisconnectInternal(cancellationToken).ConfigureAwait(false);
            }

            return await ConnectionManager(
                    false,
                    _currentDevice.ConnectionType)
                .OnSuccess(connectionManager =>
                    connectionManager.Connect(_currentDevice.Port, LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(() =>
                {
                    _currentDevice.Initialized = true;
                    _currentDevice.Connected = true;
                })
                .OnFailure(() => { _currentDevice.Initialized = false; })
                .ConfigureAwait(false);
        }

        public Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken)
        {
            if (!_currentDevice.Initialized)
                return TaskEx.FromResult(Result.Fail("Device not connected"));

            return OnDisconnectInternal(cancellationToken);
        }

        private Task<Result> OnDisconnectInternal(CancellationToken cancellationToken)
        {
            _cancellationTokenSource?.Cancel();
            return ConnectionManager(false)
                .OnSuccess(x => x.Disconnect(_currentDevice.Port, cancellationToken))
                .OnSuccess(() => { _currentDevice.Connected = false; _currentDevice.Initialized = false; });
        }

        public async Task<Result<List<ResponseValue>>> OnReadConfigurationAsyncCommand(
            CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ReadConfiguration(
                    LinkCancellationToken(
                        cancellationToken).Token)).ConfigureAwait(false);
        }

        public async Task<Result> OnStoreConfigurationAsyncCommand(
            Dictionary<int, object> trackItems,
            CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.WriteStoreConfigurationAsync(trackItems, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public Task<Result> OnStoreConfigurationToFileAsyncCommand(
            string filePath,
            CancellationToken cancellationToken)
        {
            var configResult = ConfigurationProvider.Instance.Provide();
            if (configResult.IsFailure)
                return TaskEx.FromResult(Result.Fail(configResult.Error));

            if (string.IsNullOrEmpty(configResult.Value.FmType))
                return TaskEx.FromResult(Result.Fail("Can't save configuration"));

            var currentParameterValues = PropertyVault.Default.GetCurrentValues();

            var configuration = new ConfigurationPortation
            {
                Version = configResult.Value.Version,
                HwVersion = configResult.Value.HwVersion,
                Title = configResult.Value.Title,
                MinConfiguratorVersion = configResult.Value.MinimumConfiguratorVersion,
                FmType = configResult.Value.FmType,
                SpecId = configResult.Value.SpecId
            };

            foreach (var item in currentParameterValues.Value.OrderBy(x => x.Key))
            {
                var parameter = new ConfigurationPortationItem
                {
                    Id = item.Key,
                    Value = Convert.ToString(item.Value, CultureInfo.InvariantCulture)
                };

                configuration.ConfigurationPortationItems.Add(parameter);
            }

            if (_currentDevice.Initialized && 
                _currentDevice.KeywordSupported &&
                configResult.Value.Keyword != null &&
                !string.IsNullOrEmpty(_currentDevice.Keyword))
            {
                configuration.ConfigurationPortationItems.Add(new ConfigurationPortationItem
                {
                    Id = configResult.Value.Keyword.ParameterId,
                    Value = _currentDevice.Keyword
                });
            }

            return TaskEx.FromResult(
                FileStore.Instance.SemiColonSeparated(
                    configuration,
                    filePath,
                    true));
        }

        public async Task<Result> OnResetToDefaultAsyncCommand(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ResetToDefault(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<FirmwareUpdateResult> UpdateFirmware(FirmwareConfiguration configuration, CancellationToken cancellationToken)
        {
            var connectionManagerResult = ConnectionManager(true);
            if (connectionManagerResult.IsFailure)
                return FirmwareUpdateResult.UpdateFailed();

            var connectionManager = connectionManagerResult.Value;
            
            LinkGuard guard = await connectionManager.LockAsync(cancellationToken);

            var address = guard.Link.Address;

            var result = default(FirmwareUpdateResult);

            try
            {
                if (guard.Link.Connected)
                {
                    guard.Link.Close();
                }

                Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Initializing));

                var fwFileName = configuration.FilePath;
                FrameContainer container;

                try
                {
                    container = ContainerLoader.FromFile(fwFileName);
                }
                catch (Exception error)
                {
                    Log.Error("Unable to load firmware image.", error);
                    result = FirmwareUpdateResult.InvalidFw();
                    return result;
                }

                var port = PortFactory.Default.Create(address, DeviceType.FMB);

                Jalterex.FirmwareUpdater.Device device;

                try
                {
                    device = await port.DeviceInfoAsync(-1, cancellationToken).ConfigureAwait(false);
                }
                catch (DeviceNotConnectedException)
                {
                    result = FirmwareUpdateResult.UpdateFailed();
                    return result;
                }

                if (device.IMEI != configuration.IMEI)
                {
                    result = FirmwareUpdateResult.InvalidImei();
                    return result;
                }

                try
                {
                    await port.ValidateVersionAsync(device, container, -1, cancellationToken).ConfigureAwait(false);
                }
                catch (ValidateVersionException error)
                {
                    switch (error.Error)
                    {
                        case ValidateVersionError.Timeout:
                            result = FirmwareUpdateResult.Cancelled();
                            return result;
                        case ValidateVersionError.NotAllowedImei:
                            result = FirmwareUpdateResult.InvalidImei();
                            return result;
                        case ValidateVersionError.NotAllowedVersion:
                            result = FirmwareUpdateResult.FwNotMatch();
                            return result;
                        case ValidateVersionError.NotCompatible:
                            result = FirmwareUpdateResult.FwUpdateMustBeExtended();
                            return result;
                        case ValidateVersionError.WrongVersion:
                            result = FirmwareUpdateResult.NotAcceptedVersion();
                            return result;
                        case ValidateVersionError.WrongDeviceId:
                            result = FirmwareUpdateResult.NotAcceptedDeviceId();
                            return result;
                        case ValidateVersionError.WrongSpecId:
                            result = FirmwareUpdateResult.NotAcceptedSpecId();
                            return result;
                        case ValidateVersionError.Error:
                            result = FirmwareUpdateResult.NotAcceptedUnknown();
                            return result;
                        default:
                            result = FirmwareUpdateResult.NotAcceptedUnknown();
                            return result;
                    }
                }

                var events = new FlashOperationEvents();
                events.Notification += (o, e) =>
                {
                    switch (e.State)
                    {
                        case FlashOperationState.EnterBootMode when e is FlashOperationCompletedEventArgs:
                            Messenger.Instance.Send(
                                new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.UartMode));
                            break;

                        case FlashOperationState.Header when e is FlashOperationStartEventArgs:
                            Messenger.Instance.Send(
                                new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.TransmittionStart));
                            break;

                        case FlashOperationState.Transmit when e is FlashOperationProgressEventArgs args:
                            Messenger.Instance.Send(
                                new FirmwareUpdatedEventArgs(
                                    address,
                                    FirmwareUpdateState.Transmiting,
                                    100 * args.Index / args.Count));
                            break;

                        case FlashOperationState.LastPacket when e is FlashOperationCompletedEventArgs:
                            Messenger.Instance.Send(
                                new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.TransmittionEnd));
                            break;

                        case FlashOperationState.WaitForRestart when e is FlashOperationStartEventArgs:
                            Messenger.Instance.Send(
                                new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Rebooting));
                            break;

                        case FlashOperationState.WaitForRestart when e is FlashOperationCompletedEventArgs:
                            Messenger.Instance.Send(
                                new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Reconnected));
                            break;
                    }
                };

                try
                {
                    await port.FlashAsync(fwFileName, container, events, -1, cancellationToken).ConfigureAwait(false);

                    result = FirmwareUpdateResult.Ok();
                }
                catch (FlashOperationFailedException)
                {
                    result = FirmwareUpdateResult.UpdateFailed();
                }
            }
            finally
            {
                try
                {
                    await guard.Link.OpenAsync(address);
                }
                catch (Exception error)
                {
                    Log.Error("Reconnnect after flashing failed.", error);
                }

                guard.Dispose();
            }

            return result;
        }

        public async Task<Result> OnReadRecordsAsyncCommand(FileInfo fileInfo, CancellationToken cancellationToken)
        {
            var connectionManagerResult = ConnectionManager(true);

            if (connectionManagerResult.IsFailure)
                return connectionManagerResult;

            var connectionManager = connectionManagerResult.Value;

            try
            {
                Messenger.Instance.Subscribe<TransmissionEventArgs>(GetType(), OnTransmissionStateChanged);

                return await connectionManager.ReadRecords(
                        _currentDevice.Imei,
                        fileInfo,
                        LinkCancellationToken(cancellationToken).Token)
                    .ConfigureAwait(false);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<TransmissionEventArgs>(GetType());
            }
        }

        public async Task<Result> OnRebootAsyncCommand(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.RebootDevice(cancellationToken))
                .ConfigureAwait(false);
        }

        private void OnTransmissionStateChanged(TransmissionEventArgs args)
        {
            switch (args.State)
            {
                case TransmissionState.Open:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.Initializing));
                    break;

                case TransmissionState.Transmit:
                    ReadRecords?.Invoke(this,
                        new ReadRecordsEventArgs(ReadRecordsState.TotalRecordsCount, args.Progress));
                    break;

                case TransmissionState.Download:
                    ReadRecords?.Invoke(this,
                        new ReadRecordsEventArgs(ReadRecordsState.CorruptedRecordsCount, args.Progress));
                    break;

                case TransmissionState.Receive:
                    ReadRecords?.Invoke(this,
                        new ReadRecordsEventArgs(ReadRecordsState.ValidRecordsCount, args.Progress));
                    break;

                case TransmissionState.Close:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.TransmittionEnd));
                    break;
            }
        }

        public async Task<Result<DeviceInfo>> OnGetDeviceInfo(
            CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetDeviceInfo(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<SimOperationInfo>> OnSimPinOperationAsyncCommand(
            SimPinOperationCode operationCode,
            string currentPin,
            string newPin,
            CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.SimPinOperation(_currentDevice.Port, operationCode, currentPin, newPin, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> OnResetSentData(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ResetSentData(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> OnResetReceivedData(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ResetReceivedData(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> OnResetReceivedSms(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ResetReceivedSms(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> OnResetSentSms(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ResetSentSms(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.SetKeyword(keyword, keywordRepeat, LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(x => { _currentDevice.Keyword = keyword; })
                .ConfigureAwait(false);
        }

        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.EnterKeyword(keyword, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetKeywordStatus(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }
        
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetKeywordStatus(target, disableLog, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }
        
        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.RemoveKeyword(LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(x => { _currentDevice.Keyword = null; })
                .ConfigureAwait(false);
        }

        public async Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ChangeKeyword(oldKeyword, newKeyword, LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(x => { _currentDevice.Keyword = newKeyword; })
                .ConfigureAwait(false);
        }

        public async Task<Result<string>> OnGetUnlockCode(string target, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetUnlockCode(target, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.UnlockDevice(code, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetSensorIds(sensorType, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.EnableDiscoverable(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.StartScanAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.StopScanAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetScanStateAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetDiscoveredDevices(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetPairedDevicesAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.StartPairingAsync(address, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.GetPairingStatusAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.EnterPinAsync(pin, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ClearPairedDevicesAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ClearPairedDeviceByAddressAsync(address, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.DiscoverBleDevices(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ReadBleServicesAsync(address, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<StringBuilder>> CaptureLog(TimeSpan captureTime, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.CaptureLogAsync(LinkCancellationToken(cancellationToken).Token, captureTime))
                .ConfigureAwait(false);
        }

        public async Task<Result> CaptureDump(string directoryPath, CancellationToken cancellationToken)
        {
            var waitResult = await WaitWhileBusy("Capture dump cancelled", cancellationToken).ConfigureAwait(false);

            if (waitResult.IsFailure)
                return waitResult;

            _isBusy = true;

            try
            {
                var dumpList = await ConnectionManager(true)
                    .OnSuccess(x => x.GetCaptureDump(LinkCancellationToken(cancellationToken).Token))
                    .ConfigureAwait(false);

                if (dumpList.IsFailure)
                    return dumpList;

                var nameCount = 0;

                foreach (var fileName in dumpList.Value.FileNames)
                {
                    var path = $"{dumpList.Value.RootDirectory}{fileName}";
                    var localPath = Path.Combine(directoryPath, fileName);

                    if (!IsInsideDirectory(directoryPath, localPath))
                        return Result.Fail("Invalid file name", Log);

                    Messenger.Instance.Send(new DownloadFileEventArgs(nameCount + 1, dumpList.Value.FileNames.Count));
                    var downloadResult = await ConnectionManager(true)
                        .OnSuccess(x => x.ReadDownloadDataChunks(path, LinkCancellationToken(cancellationToken).Token, false))
                        .ConfigureAwait(false);

                    if (downloadResult.IsFailure)
                        if (nameCount > 0)
                            return Result.Ok();
                        else
                            return Result.Fail("Failed to download dump", Log);


                    var item = downloadResult.Value;

                    if (!item.IsValid)
                        return Result.Fail("Invalid file", Log);

                    FileStore.Instance.Save(localPath, item.FileBytes);

                    await ConnectionManager(true)
                        .OnSuccess(x => x.DownloadFileControl(true, LinkCancellationToken(cancellationToken).Token))
                        .ConfigureAwait(false);

                    nameCount++;
                }

                return Result.Ok();
            }
            finally
            {
                _isBusy = false;
            }
        }

        public async Task<Result> StartCaptureAcc(int accCaptureTime, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.StartAccAsync(LinkCancellationToken(cancellationToken).Token, accCaptureTime))
                .ConfigureAwait(false);
        }

        public async Task<Result> StopCaptureAcc(CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.StopCaptureAcc(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result<List<AccResult>>> UploadAccData(
            string logDir,
            CancellationToken cancellationToken)
        {
            var accData = await ConnectionManager(true)
                .OnSuccess(x => x.GetAccReportAsync(LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);

            if (accData.IsFailure)
                return accData;

            var accExport = new AccelerometerExport(_currentDevice.FmType, _currentDevice.Imei, logDir);

            var fileWriter = new TextFileWriter(new FileInfo(accExport.LogPath));

            foreach (var accResult in accData.Value)
            {
                var dateTime = accResult.DateTime;
                var milliseconds = 0;
                foreach (var coordinate in accResult.AccCoordinates)
                {
                    fileWriter.Write(
                        $"{dateTime:yyyy-MM-dd HH:mm:ss}:{milliseconds:0000};{coordinate.X};{coordinate.Y};{coordinate.Z}");
                    fileWriter.Write(Environment.NewLine);

                    milliseconds += 40;

                    if (milliseconds >= 1000)
                    {
                        dateTime = dateTime.AddSeconds(1);
                        milliseconds -= 1000;
                    }
                }
            }

            fileWriter.Save();

            return accData;
        }

        public async Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ToggleOnDout(id, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ToggleOffDout(id, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);
        }

        public async Task<Result> UploadCertificateFilesToDevice(
            string[] paths,
            CancellationToken cancellationToken)
        {
            var progress = 1;
            foreach (var path in paths)
            {
                if (cancellationToken.IsCancellationRequested)
                    return Result.Fail("Certificates uploading cancelled");

                Messenger.Instance.Send(
                    new CertificateUploadingFileEventArgs(progress, paths.Length));

                Log.Info($"Notifying device that certificate file will be uploaded. File: '{path}'");

                var notificationResult = await ConnectionManager(true)
                    .OnSuccess(x => x.GetFileUploadInfo(path, cancellationToken))
                    .ConfigureAwait(false);

                if (notificationResult.IsFailure)
                    return notificationResult;

                Log.Info($"Uploading certificate file '{path}'");

                var handlingResult = await ConnectionManager(true)
                    .OnSuccess(x => x.UploadWithProgress(File.ReadAllBytes(path), notificationResult.Value, cancellationToken))
                    .ConfigureAwait(false);

                if (handlingResult.IsFailure)
                    return handlingResult;

                Log.Info($"File '{path}' was successfully uploaded");

                progress++;
            }

            return Result.Ok();
        }

        public async Task<Result> DownloadCertificateFilesFromDevice(
            List<string> certificateFilesPaths,
            string fileSavePath,
            CancellationToken cancellationToken)
        {
            var waitResult = await WaitWhileBusy("Certificate files downloading was canceled.", cancellationToken).ConfigureAwait(false);

            if (!waitResult.IsSuccess)
                return waitResult;

            _isBusy = true;

            try
            {
                var progress = 1;
                foreach (var certFilePath in certificateFilesPaths)
                {
                    Log.Info($"Downloading certificate file '{certFilePath}'");

                    Messenger.Instance.Send(new DownloadFileEventArgs(progress, certificateFilesPaths.Count));

                    var downloadResult = await ConnectionManager(true)
                        .OnSuccess(x => x.ReadDownloadDataChunks(certFilePath, cancellationToken, false))
                        .ConfigureAwait(false);

                    if (downloadResult.IsFailure)
                        return Result.Fail($"Error occured while downloading file '{Path.GetFileName(certFilePath)}': {downloadResult.Error} (all files prior to this one were saved). ");

                    var item = downloadResult.Value;

                    if (!item.IsValid)
                        return Result.Fail($"Downladed file '{Path.GetFileName(certFilePath)}' is invalid. Files prior to this one were saved.");

                    FileStore.Instance.Save(Path.Combine(fileSavePath, Path.GetFileName(certFilePath)), item.FileBytes);

                    await ConnectionManager(true)
                        .OnSuccess(x => x.DownloadFileControl(true, cancellationToken))
                        .ConfigureAwait(false);

                    Log.Info($"Certificate file '{certFilePath}' was successfully downloaded.");

                    progress++;
                }

                return Result.Ok();
            }
            finally
            {
                _isBusy = false;
            }
        }

        public async Task<Result> DeleteFilesFromDevice(
            IEnumerable<string> paths,
            CancellationToken cancellationToken)
        {
            var result = await WaitWhileBusy("Deleting was canceled.", cancellationToken).ConfigureAwait(false);

            if (result.IsSuccess == false)
                return result;

            _isBusy = true;

            try
            {
                foreach (var path in paths)
                {
                    Log.Info($"Deleting file '{path}'.");

                    Messenger.Instance.Send(new DeleteFileEventArgs(path));

                    var deleteFileResult = await ConnectionManager(true)
                        .OnSuccess(x => x.DeleteRemoveFile(path, cancellationToken))
                        .ConfigureAwait(false);

                    if (deleteFileResult.IsFailure)
                        return Result.Fail($"Failed to delete file '{path}'. {deleteFileResult.Error}");

                    Log.Info($"File '{path}' was successfully deleted.");
                }

                return Result.Ok();
            }
            finally
            {
                _isBusy = false;
            }
        }

        private static bool IsInsideDirectory(string directoryPath, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private async Task<Result> WaitWhileBusy(string error, CancellationToken cancellationToken)
        {
            try
            {
                while (_isBusy)
                {
                    await TaskEx.Delay(100, cancellationToken).ConfigureAwait(false);
                }

                return Result.Ok();
            }
            catch (OperationCanceledException)
            {
                return Result.Fail(error);
            }
        }
    }
}
