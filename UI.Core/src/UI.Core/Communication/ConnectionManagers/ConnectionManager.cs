/*
 * Drives a request and reply exchange with a device over one ILink, either a serial port or
 * Bluetooth. Each operation opens the link if needed, writes one command object, reads the reply
 * within a timeout and returns a Result that holds parsed info or an error text. Opening is
 * followed by an info-command handshake that is tried up to three times, and the address that
 * worked is kept in _address so that later calls finding the link closed can reopen it through
 * InternalConnect. One AsyncSemaphore, reached through LockAsync, is held only by the connect,
 * disconnect, device-info and keyword-status entry points; the other operations use the link
 * without taking it, and callers may take the guard themselves. Advanced commands are built by
 * CommandFactory and pass through ExecuteAdvancedCommandWithResponse, which checks the protocol
 * id, the CRC expectation and the response id before their payloads are decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Core;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.SIMCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        #region Object methods and properties
        /// <summary>
        /// Serial links get a timeout value of 10000, a third of the 30000 given to Bluetooth by
        /// the next factory. The value is passed unchanged to each ExecuteWithTimeout call and is
        /// the default for advanced reads.
        /// </summary>
        public static ConnectionManager CreateSerial() =>
            new ConnectionManager(SerialPortWrapper.Link.SerialPort(), 10000);

        public static ConnectionManager CreateBlueTooth() =>
            new ConnectionManager(SerialPortWrapper.Link.BlueTooth(), 30000);

        /// <summary>
        /// Builds advanced commands: NewAdvancedCommand for configuration page requests, and
        /// ExecuteDefaultCommand for the advanced-command paths from a command id and an optional
        /// payload.
        /// </summary>
        private readonly CommandFactory _commandFactory = new CommandFactory();

        /// <summary>
        /// Shared by every method that goes through LockAsync. The helpers ending in Internal do
        /// not take it, so code that already holds the guard calls those helpers rather than the
        /// public methods.
        /// </summary>
        private readonly AsyncSemaphore _semaphore = new AsyncSemaphore();

        // The address a device last answered on: where the link reopens when a job finds it closed.
        private string _address;

        /// <summary>
        /// Private, so a manager is only made through CreateSerial or CreateBlueTooth, each pairing
        /// a link kind with its timeout.
        /// </summary>
        private ConnectionManager(ILink link, int timeout)
        {
            Link = link;
            Timeout = timeout;
        }

        public ILink Link { get; }

        /// <summary>
        /// Timeout value given to ExecuteWithTimeout for handshakes and replies;
        /// AdvancedReadInternal replaces it when a command sets a positive TimeoutOverride.
        /// </summary>
        public int Timeout { get; }

        /// <summary>
        /// Reopens a closed link at the remembered _address and proves the device answers, without
        /// taking the semaphore. Operations in this class call it before their own writes; an
        /// already connected link returns success with no handshake.
        /// </summary>
        private async Task<Result> InternalConnect(CancellationToken cancellationToken)
        {
            if (Link.Connected)
            {
                return Result.Success();
            }

            // Closing first means OpenAsync always starts from a closed link. If neither Connect
            // nor a port probe has yet succeeded, _address is still null and OpenAsync receives
            // null.
            Link.Close();
            Result result = await Link.OpenAsync(_address, cancellationToken);

            if (result.IsFailure)
            {
                return result;
            }

            try 
            {
                Log.InfoFormat("Trying to connect to {0}", _address);
                const byte retryCount = 3;

                // Up to three info handshakes. A failure on attempt 0 or 1 waits 500 ms and
                // retries, and a failure on attempt 2 closes the link and returns that attempt's
                // error, so a silent device costs at most two delays plus three reply timeouts.
                for (byte i = 0; i < retryCount; i++)
                {
                    Result<DeviceInfo> deviceInfo = await GetDeviceInfoInternal(cancellationToken);

                    if (deviceInfo.IsSuccess)
                    {
                        break;
                    }

                    if (i == retryCount - 1)
                    {
                        Link.Close();
                        return Result.Failure(deviceInfo.Error);
                    }

                    await TaskEx.Delay(500, cancellationToken);
                }

                return Result.Success();
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the handshake or the delay closes the link, so the next call
                // starts with a reopen. Cancellation inside OpenAsync happens before this try and
                // is not caught here.
                Link.Close();
                return Result.Failure($"Async operation {nameof(InternalConnect)} cancelled");
            }
        }

        /// <summary>
        /// Opens the link outside the guard if needed, then sends the info command while holding
        /// it.
        /// </summary>
        public async Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<DeviceInfo>(connectResult.Error);
                }
            }

            using (await LockAsync(cancellationToken))
            {
                return await GetDeviceInfoInternal(cancellationToken);
            }
        }

        /// <summary>
        /// Sends InfoCommand, reads one reply within Timeout and parses it through ParseDeviceInfo.
        /// The read and parse steps are chained with OnSuccess and converted with ToResult, which
        /// is given the error texts "Not connected" and "Failed to get info" together with the
        /// logger.
        /// </summary>
        private Task<Result<DeviceInfo>> GetDeviceInfoInternal(CancellationToken cancellationToken) => Link
            .WriteAsync(InfoCommand.Default, cancellationToken)
            .OnSuccess(() => ResultTimeoutExtension
                .ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Info command timed out", cancellationToken)
                .ToResult("Not connected", Log))
            .OnSuccess(infoResponse => ParseDeviceInfo(infoResponse)
                .ToResult("Failed to get info", Log));

        public async Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken)
        {
            using (await LockAsync(cancellationToken))
            {
                return await GetDeviceInfoFromPortInternal(target, cancellationToken);
            }
        }

        /// <summary>
        /// Reuses the open link only when it already points at target. Otherwise
        /// TryGetDeviceInfoFromLink probes target, and only a successful probe records target as
        /// _address for later reconnects.
        /// </summary>
        private async Task<Result<DeviceInfo>> GetDeviceInfoFromPortInternal(string target, CancellationToken cancellationToken)
        {
            if (Link.Connected && Link.Address == target)
            {
                return await GetDeviceInfoInternal(cancellationToken);
            }

            return await Link.TryGetDeviceInfoFromLink(target, Timeout, cancellationToken).OnSuccess(() => _address = target);
        }

        /// <summary>
        /// Waits on the shared semaphore and returns a LinkGuard tied to this link; the using
        /// blocks in this class dispose it when their body ends.
        /// </summary>
        public async Task<LinkGuard> LockAsync(CancellationToken cancellationToken) => await LinkGuard.LockAsync(Link, _semaphore, cancellationToken);

        /// <summary>
        /// Explicit connect, either to a chosen port or, with a null target, to whatever port
        /// OpenAsync picks. All of it runs under the guard.
        /// </summary>
        public async Task<Result> Connect(string target, CancellationToken cancellationToken)
        {
            using (await LockAsync(cancellationToken))
            {
                if (Link.Connected)
                {
                    // With the link already open, a null target accepts any port and a matching
                    // address avoids a reopen; a different address falls through and the current
                    // link is closed.
                    if (target == null || Link.Address == target)
                    {
                        return Result.Success();
                    }
                }

                Link.Close();
                string targetLog = "best port available";

                if (target != null)
                {
                    targetLog = target;
                }

                Result result;

                try
                {
                    Log.InfoFormat("Trying to connect to {0}", targetLog);
                    // The open is bounded by Timeout. A cancellation here returns a failure
                    // without closing the link, unlike the cancellation handler below.
                    result = await Link.OpenAsync(target, cancellationToken).ExecuteWithTimeout(Timeout, "Link connect timed out", cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return Result.Failure("Connection cancelled");
                }

                if (result.IsFailure)
                {
                    return result;
                }

                try
                {
                    const byte retryCount = 3;

                    // Same three-try handshake as InternalConnect, except that each attempt is
                    // also wrapped in ExecuteWithTimeout.
                    for (byte i = 0; i < retryCount; i++)
                    {
                        Result<DeviceInfo> deviceInfo = await GetDeviceInfoInternal(cancellationToken).ExecuteWithTimeout(Timeout, "Info get timed out", cancellationToken);

                        if (deviceInfo.IsSuccess)
                        {
                            break;
                        }

                        if (i == retryCount - 1)
                        {
                            Link.Close();
                            return Result.Failure(deviceInfo.Error);
                        }

                        await TaskEx.Delay(500, cancellationToken);
                    }

                    // With a null target the link chose the port, so its Address is recorded.
                    // _address is only written after a handshake succeeds, so a failed connect
                    // keeps the previous address.
                    _address = target ?? Link.Address;
                    return Result.Success();
                }
                catch (OperationCanceledException)
                {
                    Link.Close();
                    return Result.Failure($"Async operation {nameof(Connect)} cancelled");
                }
            }
        }

        public async Task<Result> Disconnect(string target, CancellationToken cancellationToken)
        {
            using (await LockAsync(cancellationToken))
            {
                // Closes the link under the guard and always reports success. _address is left as
                // it was, so the next operation that calls InternalConnect reopens the same
                // address.
                Link.Close(); return Result.Success();
            }
        }

        /// <summary>
        /// Reads the configuration in two stages without the semaphore. One ReadPropertiesCommand
        /// for the full configuration id set returns a header of ids and per-id page counts, then
        /// each page is fetched with its own advanced command and decoded into ResponseValue items,
        /// appended to one list in id and page order.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> ReadConfiguration(CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<List<ResponseValue>>(connectResult.Error);
                }
            }

            List<ResponseValue> list = new List<ResponseValue>();

            byte[] ids = Amd.GenerateConfigurationIdsSet();

            Result<Response> readConfigurationResult = await Link
                .WriteAsync(new ReadPropertiesCommand(ids, ids), cancellationToken).Snd(default(Response))
                .OnSuccess(() => Link.ReadAsync(cancellationToken).ToResult("Failed to read"))
                .OnSuccess(response => response.ToResult("Failed to read")
                                               .TapSuccess(Dump));

            if (readConfigurationResult.IsFailure)
            {
                return Result.Failure<List<ResponseValue>>(readConfigurationResult.Error);
            }

            Response readPropertiesResponse = readConfigurationResult.Value;

            // CheckHeader at offset 0 gives the number of ids. Convert.ToByte throws
            // OverflowException if that value is above 255 or negative, and zero skips the loop
            // and returns an empty list.
            int br = Amd.CheckHeader(readPropertiesResponse.Data, 0);
            byte number = Convert.ToByte(br);
            byte[] rec = readPropertiesResponse.Data;

            for (byte i = 1; i < number + 1; i++)
            {
                // br is recomputed from offset 2 of the current buffer for each id, and later sets
                // how many extra RemoveBrec calls trim the buffer.
                br = Amd.CheckHeader(rec, 2);

                // Indexes read the buffer as trimmed by earlier passes. With number = 3, the first
                // pass takes id from rec[1] and its page count from rec[2 + 3 + 1] = rec[6].
                byte id = rec[i];
                byte count = rec[2 + number + i];

                List<Response> responses = new List<Response>();

                // A count of zero sends no requests and adds nothing for this id, though the
                // buffer is still trimmed below.
                for (byte j = 0; j < count; j++)
                {
                    Response values;

                    try
                    {
                        // 100 ms pauses come before and after each page request. A failed write or
                        // timed read ends the whole method with that error, and values already
                        // collected are dropped.
                        await TaskEx.Delay(100, cancellationToken);
                        Result written = await Link.WriteAsync(_commandFactory.NewAdvancedCommand(UI.Core.Conventions.AdvancedCommand.GetAmdProperties(id, j)), cancellationToken);
                        if (written.IsFailure)
                        {
                            return Result.Failure<List<ResponseValue>>(written.Error);
                        }

                        Result<Response> response = await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Response read Timed out", cancellationToken);

                        if (response.IsFailure)
                        {
                            return Result.Failure<List<ResponseValue>>(response.Error);
                        }

                        values = response.Value;
                    }
                    catch (Exception)
                    {
                        // Any exception, including cancellation of a delay or read, is logged and
                        // rethrown, so it leaves this method as an exception rather than a failed
                        // Result.
                        Log.Debug("CONFIGURATION STATUS ERROR");
                        throw;
                    }

                    await TaskEx.Delay(100, cancellationToken);
                    responses.Add(values);
                }

                // Decoding starts only after every page of this id has arrived; values keep page
                // order because responses was filled in order.
                responses.ForEach(response =>
                {
                    foreach (ResponseValue val in AmdPageResponse.GetResponseValues(-1, id, response.Data, 0))
                    {
                        list.Add(val);
                    }
                });

                // Trims 2 + count * 2 leading entries. For count = 3 that is eight RemoveBrec
                // calls, followed by br more below.
                for (int i2 = 0; i2 < 2 + (count * 2); i2++)
                {
                    rec = Amd.RemoveBrec(rec); // remove (number of records) field and it's content
                }

                for (int i2 = 0; i2 < br; i2++)
                {
                    rec = Amd.RemoveBrec(rec); // remove records
                }
            }

            return Result.Success(list);
        }

        /// <summary>
        /// Writes the properties, then a WriteSettingsCommand, without the semaphore. It waits 100
        /// ms before the property write, 200 ms between the two writes and 100 ms after, and
        /// returns the settings write's result without reading a reply.
        /// </summary>
        public async Task<Result> StoreConfiguration(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure(connectResult.Error);
                }
            }

            await TaskEx.Delay(100, cancellationToken);
            // If WriteProperties fails, WriteSettingsCommand is never sent.
            Result writePropertiesResult = await WriteProperties(propertyEntries, cancellationToken);

            if (writePropertiesResult.IsFailure)
            {
                return Result.Failure(writePropertiesResult.Error);
            }

            await TaskEx.Delay(100, cancellationToken);

            await TaskEx.Delay(100, cancellationToken);
            Result writeResult = await Link.WriteAsync(new WriteSettingsCommand(), cancellationToken);
            await TaskEx.Delay(100, cancellationToken);
            return writeResult;
        }

        public async Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<SimOperationInfo>(connectResult.Error);
                }
            }

            Result result = await Link.WriteAsync(new SimCommand(operationCode, currentPin, newPin), cancellationToken);

            if (result.IsFailure)
            {
                return Result.Failure<SimOperationInfo>(result.Error);
            }

            // ReadSimPin takes the place of the generic read for this reply. The reply is bounded
            // by Timeout, converted with the error text "No response received" and mapped through
            // ToSimOperationInfo.
            Result<Response> resultResponse = await Link.ReadSimPin(cancellationToken).ExecuteWithTimeout(Timeout, "Link response Timed out", cancellationToken);
            return resultResponse.ToResult("No response received").Map(x => x.ToSimOperationInfo());
        }

        public async Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<KeywordInfo>(connectResult.Error);
                }
            }

            // The check runs after the link has been opened, so a mismatch leaves the link
            // connected but sends nothing. The == comparison is ordinal, so a difference in case
            // also counts as a mismatch.
            if (keyword != keywordRepeat)
            {
                return Result.Failure<KeywordInfo>("Keyword and keyword repeat does not match");
            }

            // The keyword methods share the same reply handling: one read bounded by Timeout,
            // parsed by GetKeywordInfo.
            Result writeResult = await Link.WriteAsync(new KeywordCommand(keyword), cancellationToken);

            if (writeResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(writeResult.Error);
            }

            Result<Response> readResult =
                await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Timeout", cancellationToken);

            if (readResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(readResult.Error);
            }

            return GetKeywordInfo(readResult.Value);
        }

        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<KeywordInfo>(connectResult.Error);
                }
            }

            // Differs from SetKeyword only in the extra false argument to KeywordCommand and in
            // having no repeat check.
            Result writeResult = await Link.WriteAsync(new KeywordCommand(keyword, false), cancellationToken);

            if (writeResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(writeResult.Error);
            }

            Result<Response> readResult =
                await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Timeout", cancellationToken);

            if (readResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(readResult.Error);
            }

            return GetKeywordInfo(readResult.Value);
        }

        /// <summary>
        /// Opens the link before taking the guard, then queries through the helper that does not
        /// take the guard, so the guard is requested only once.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<KeywordInfo>(connectResult.Error);
                }
            }

            using (await LockAsync(cancellationToken))
            {
                return await GetKeywordStatusInternal(cancellationToken);
            }
        }

        /// <summary>
        /// Runs entirely under the guard, can silence logging, and opens a closed link with
        /// OpenAsync alone, without the info handshake used by the other paths.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
        {
            using (await LockAsync(cancellationToken))
            {
                // Threshold belongs to the log4net repository, so Level.Off silences every logger
                // in it, not just this class's, until the finally block restores the saved level.
                Level threshold = Log.Logger.Repository.Threshold;
                try
                {
                    if (disableLog)
                    {
                        Log.Logger.Repository.Threshold = Level.Off;
                    }

                    if (!Link.Connected)
                    {
                        // With no target, the remembered _address is probed, and when the probe
                        // returns device info its PortName is opened. If the probe fails, target
                        // stays null and OpenAsync receives null.
                        if (target == null)
                        {
                            Result<DeviceInfo> deviceInfo = await Link.TryGetDeviceInfoFromLink(_address, Timeout, cancellationToken);

                            if (deviceInfo.IsSuccess && deviceInfo.Value != null)
                            {
                                target = deviceInfo.Value.PortName;
                            }
                        }

                        // _address is not updated here, unlike in Connect.
                        Result connectResult = await Link.OpenAsync(target, cancellationToken);

                        if (connectResult.IsFailure)
                        {
                            return Result.Failure<KeywordInfo>(connectResult.Error);
                        }
                    }

                    return await GetKeywordStatusInternal(cancellationToken);
                }
                catch (Exception ex)
                {
                    return Result.Failure<KeywordInfo>(ex.Message);
                }
                finally
                {
                    Log.Logger.Repository.Threshold = threshold;
                }
            }
        }

        /// <summary>
        /// Sends GetKeywordStatusCommand and reads one reply within Timeout, passing a carriage
        /// return to ReadAsync; GetKeywordInfo parses the reply.
        /// </summary>
        private Task<Result<KeywordInfo>> GetKeywordStatusInternal(CancellationToken cancellationToken) => Link
            .WriteAsync(GetKeywordStatusCommand.Default, cancellationToken)
            .OnSuccess(() => ResultTimeoutExtension
                .ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { AsciiCharacter.CarriageReturn }), Timeout, "Timeout", cancellationToken)
                .ToResult("Failed to get keyword status"))
            .OnSuccess(response => GetKeywordInfo(response))
            .ToResult("Failed to get response");

        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<KeywordInfo>(connectResult.Error);
                }
            }

            // Writes the key property that Amd.SetAmdKeyProperty builds from a one-byte value,
            // then reads and parses one reply like the other keyword methods.
            Result writeResult = await Link.WriteAsync(Amd.SetAmdKeyProperty(new byte[] { 0xFF }), cancellationToken);
            if (writeResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(writeResult.Error);
            }

            Result<Response> readResult = await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Timeout", cancellationToken);

            if (readResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(readResult.Error);
            }

            return GetKeywordInfo(readResult.Value);
        }

        public async Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<KeywordInfo>(connectResult.Error);
                }
            }

            Result writeResult = await Link.WriteAsync(new ChangeKeywordCommand(oldKeyword, newKeyword), cancellationToken);

            if (writeResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(writeResult.Error);
            }

            Result<Response> readResult = await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Timeout", cancellationToken);

            if (readResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(readResult.Error);
            }

            return GetKeywordInfo(readResult.Value);
        }

        public async Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<string>(connectResult.Error);
                }
            }

            Result writeResult = await Link.WriteAsync(UnlockCommand.Default, cancellationToken);

            if (writeResult.IsFailure)
            {
                return Result.Failure<string>(writeResult.Error);
            }

            Result<Response> readResult = await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Timeout", cancellationToken);

            if (readResult.IsFailure)
            {
                return Result.Failure<string>(readResult.Error);
            }

            // The code string is the reply's Data rendered by ToHex; a failed read returns before
            // Data is used.
            return readResult.Value.Data.ToHex(string.Empty, string.Empty, 4, 7);
        }

        public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<KeywordInfo>(connectResult.Error);
                }
            }

            // Sends the given code in a new UnlockCommand; the reply is parsed as keyword info, as
            // in the keyword methods.
            Result writeResult = await Link.WriteAsync(new UnlockCommand(code), cancellationToken);

            if (writeResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(writeResult.Error);
            }

            Result<Response> readUnlockResult = await Link.ReadAsync(cancellationToken).ExecuteWithTimeout(Timeout, "Timeout", cancellationToken);

            if (readUnlockResult.IsFailure)
            {
                return Result.Failure<KeywordInfo>(readUnlockResult.Error);
            }

            return GetKeywordInfo(readUnlockResult.Value);
        }

        public async Task<Result> ReadRecords(string imei, FileInfo fileInfo, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return connectResult;
                }
            }

            // File.Create creates or truncates the file, and the empty using block closes it at
            // once, leaving an empty file before the configuration read.
            using (File.Create(fileInfo.FullName))
            {
            }

            Result<List<ResponseValue>> readConfigurationResult = await ReadConfiguration(cancellationToken);

            // Truncated again after ReadConfiguration, so no configuration values stay in the file
            // and DownloadRecords starts from an empty file. A failed configuration read returns
            // its error before any download.
            using (File.Create(fileInfo.FullName))
            {
            }

            return readConfigurationResult.IsFailure ? Result.Failure(readConfigurationResult.Error) : await DownloadRecords(imei, fileInfo, cancellationToken);
        }

        /// <summary>
        /// Each status wrapper only picks the command id; connecting, the exchange and the decoding
        /// happen in GetDeviceStatus.
        /// </summary>
        public Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken) =>
            GetDeviceStatus(AdvancedCommand.CommandId.GetStatusData, cancellationToken);

        public Task<Result<List<ResponseValue>>> GetIoDeviceStatus(CancellationToken cancellationToken) =>
            GetDeviceStatus(AdvancedCommand.CommandId.RequestIoInfo, cancellationToken);

        public Task<Result<List<ResponseValue>>> GetObdDeviceStatus(CancellationToken cancellationToken) =>
            GetDeviceStatus(AdvancedCommand.CommandId.RequestObdInfo, cancellationToken);

        public Task<Result<List<ResponseValue>>> GetLvcanDeviceStatus(CancellationToken cancellationToken) =>
            GetDeviceStatus(AdvancedCommand.CommandId.RequestLvcanInfo, cancellationToken);

        /// <summary>
        /// Connects if needed, runs the advanced command with no payload, then decodes the reply's
        /// Value. The CAN adapter layout is used for RequestLvcanInfo and the general status layout
        /// for every other id.
        /// </summary>
        private async Task<Result<List<ResponseValue>>> GetDeviceStatus(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<List<ResponseValue>>(connectResult.Error);
                }
            }

            Log.Debug($"Executing {(byte)commandId:X2} advanced command");

            Result<AdvancedResponse> readResult =
                await ExecuteAdvancedCommandWithResponse(commandId, null, cancellationToken);

            return readResult.IsFailure ? Result.Failure<List<ResponseValue>>(readResult.Error) :
                commandId == AdvancedCommand.CommandId.RequestLvcanInfo ?
                    readResult.Value.Value!.Decode(AdvancedAssembly.CanAdapterStatus.Values).ToList() :
                    readResult.Value.Value!.Decode(AdvancedAssembly.StatusResponse.Values).ToList();
        }

        public async Task<Result<byte[]>> GetSensorIds(SensorType sensorType, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return Result.Failure<byte[]>(connectResult.Error);
                }
            }

            Log.Debug("Executing SOGI advanced command");

            // The numeric value of sensorType is cast straight to a command id, so each SensorType
            // member must equal the command id meant for it. The payload bytes are returned
            // undecoded.
            Result<AdvancedResponse> readResult = await ExecuteAdvancedCommandWithResponse((AdvancedCommand.CommandId)sensorType, null, cancellationToken);

            return readResult.IsFailure ? Result.Failure<byte[]>(readResult.Error) : Result.Success(readResult.Value.PayloadBytes);
        }

        /// <summary>
        /// These format and reset wrappers send no payload and report only whether the device
        /// answered with the matching response id.
        /// </summary>
        public Task<Result> FormatMicroSd(CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(AdvancedCommand.CommandId.FormatMicroSD, cancellationToken);

        public Task<Result> ResetSentData(CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetSentData, cancellationToken);

        public Task<Result> ResetReceivedData(CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetReceivedData, cancellationToken);

        public Task<Result> ResetSentSms(CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetSentSmsCount, cancellationToken);

        public Task<Result> ResetReceivedSms(CancellationToken cancellationToken) =>
            ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetReceivedSmsCount, cancellationToken);

        /// <summary>
        /// Runs an advanced command and reduces its reply to success or an error text; success
        /// needs the response id to equal the command id numerically.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommand(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            Result<AdvancedResponse> response = await ExecuteAdvancedCommandWithResponse(commandId, payloadBytes, cancellationToken);

            if (response.IsFailure)
            {
                Log.ErrorFormat("Error {0}", response.Error);
                return Result.Failure(response.Error);
            }

            Response ackResponse = response.Value.Response;

            // NoResponse is checked first, so a missing reply is reported as such rather than as a
            // mismatched id.
            if (ackResponse.Id == AdvancedCommand.ResponseId.NoResponse)
            {
                Log.Error("No response received");
                return Result.Failure("No response received");
            }

            if (ackResponse.Id != (AdvancedCommand.ResponseId)commandId)
            {
                // When RealId is a defined ResponseId, the reply is decoded as a device error.
                // DecodeErrorMessage's own failure text, or a fallback naming both ids when that
                // text is null, is wrapped in "Device returned <...>"; an undefined RealId gives
                // the invalid-response message.
                if (Enum.IsDefined(typeof(AdvancedCommand.ResponseId), ackResponse.RealId))
                {
                    Result<string> errorMessage = ackResponse.DecodeErrorMessage((AdvancedCommand.ResponseId)ackResponse.RealId);

                    if (errorMessage.IsFailure)
                    {
                        Log.Debug($"Device returned {errorMessage.Error ?? $"unidentified response {ackResponse.Id} was returned instead of {commandId}."}");
                        return Result.Failure($" Device returned <{errorMessage.Error ?? $"unidentified response {ackResponse.Id} was returned instead of {commandId}"}>");
                    }

                    return Result.Failure(errorMessage.Value);
                }

                return Result.Failure($"Invalid response received, received {ackResponse.RealId} was expected {commandId}");
            }

            Log.Info("Read completed");
            return Result.Success();
        }

        /// <summary>
        /// Builds the command through the factory, writes it and reads the matching advanced reply,
        /// then runs checks driven by the flags the command carries about its own header and CRC.
        /// </summary>
        private async Task<Result<AdvancedResponse>> ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            Result<Commands.AdvancedCommands.AdvancedCommand> command = await _commandFactory.ExecuteDefaultCommand(commandId, payloadBytes, cancellationToken);

            if (command.IsFailure)
            {
                return Result.Failure<AdvancedResponse>(command.Error);
            }

            // The flags are read before the exchange, and the checks below apply only when a flag
            // is false.
            bool crcCorrect = command.Value.EncodedCommandCrcCorrect;
            bool headerIdCorrect = command.Value.HeaderResponseIdCorrect;

            Log.Debug("Start Full read communication cycle");

            Result<AdvancedResponse> fullReadResult = await Link.WriteAsync(command.Value, cancellationToken).OnSuccess(() => AdvancedReadInternal(command.Value, cancellationToken));

            if (fullReadResult.IsFailure)
            {
                return Result.Failure<AdvancedResponse>(fullReadResult.Error);
            }

            // A successful read whose value is null counts as a reply to some other command.
            if (fullReadResult.Value == null)
            {
                return Result.Failure<AdvancedResponse>("Response is NOT a response to command");
            }

            // With the header flag false, the reply passes if its ProtocolId equals the command's
            // first byte, or if the command starts with 0x12 and the ProtocolId is 0x12 or 0x14.
            // For example, a command starting 0x12 with reply 0x14 passes, while 0x10 with reply
            // 0x14 fails.
            if (!headerIdCorrect && ((command.Value.Command[0] != 0x12 || (fullReadResult.Value.ProtocolId != 0x12 && fullReadResult.Value.ProtocolId != 0x14)) && command.Value.Command[0] != fullReadResult.Value.ProtocolId))
            {
                return Result.Failure<AdvancedResponse>("Response is NOT a response to command");
            }

            // With the CRC flag false, any reply other than InvalidCrcError fails; with it true,
            // the reply id is not checked here.
            if (!crcCorrect && fullReadResult.Value.Response.Id != AdvancedCommand.ResponseId.InvalidCrcError)
            {
                return Result.Failure<AdvancedResponse>("No invalid crc response received");
            }

            Log.Info("Full read Communication END");
            return Result.Success(fullReadResult.Value);
        }

        /// <summary>
        /// Builds and sends the command like ExecuteAdvancedCommandWithResponse, but reads nothing
        /// and checks no flags.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommandWithoutReading(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            Result<Commands.AdvancedCommands.AdvancedCommand> command = await _commandFactory.ExecuteDefaultCommand(commandId, payloadBytes, cancellationToken);

            if (command.IsFailure)
            {
                return Result.Failure(command.Error);
            }

            Log.Debug("Start write command communication cycle");

            Result<Empty> writeResult = await Link.WriteAsync(command.Value, cancellationToken).Snd(default(Empty));

            if (writeResult.IsFailure)
            {
                Log.Debug($"write proto error {writeResult.Error}");
                return Result.Failure(writeResult.Error);
            }

            Log.Info("End write command communication cycle");
            return Result.Success();
        }

        /// <summary>
        /// The public advanced-command wrappers enter here: connect if needed, then run with no
        /// payload.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommand(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
        {
            if (!Link.Connected)
            {
                Result connectResult = await InternalConnect(cancellationToken);

                if (connectResult.IsFailure)
                {
                    return connectResult;
                }
            }

            return await ExecuteAdvancedCommand(commandId, null, cancellationToken);
        }

        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, CancellationToken cancellationToken) =>
            AdvancedReadInternal(command, command.ExpectedResponseId, cancellationToken);

        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId expected, CancellationToken cancellationToken) =>
            AdvancedReadInternal(command, new AdvancedCommand.ResponseId[] { expected }, cancellationToken);

        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId[] expected, CancellationToken cancellationToken)
        {
            // A positive TimeoutOverride on the command wins; zero or a negative value falls back
            // to Timeout.
            int timeout = command.TimeoutOverride > 0 ? command.TimeoutOverride : Timeout;
            // Compares enum names. When the first expected id is Ack the text is "Failed to read
            // records.", otherwise it lists every expected id joined by commas; expected must hold
            // at least one id.
            string message = expected[0].ToString() == AdvancedCommand.ResponseId.Ack.ToString("G") ? "Failed to read records." : $"Failed to get {string.Join<AdvancedCommand.ResponseId>(",", expected)}";

            // Passes the command's ProtocolId and RequestId to ReadAsync within the chosen
            // timeout, then converts the reply through ToAdvancedResponse with the expected ids.
            return ResultTimeoutExtension
                .ExecuteWithTimeout(token => Link.ReadAsync(command.ProtocolId, command.RequestId, token), timeout, "Read timeout", cancellationToken)
                .ToResult(message)
                .OnSuccess(response => response.ToAdvancedResponse(expected));
        }
        #endregion
    }
}
