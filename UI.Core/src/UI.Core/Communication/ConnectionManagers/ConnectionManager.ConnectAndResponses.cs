/*
 * Opens the device session over Link and turns raw link responses into typed values for callers.
 * ConnectDeviceAsync writes the connect command, then reads until the connect marker arrives
 * within Timeout and checks that the reply contains that marker. The two device-info methods share
 * _semaphore, so concurrent calls to them wait their turn on the link. The static helpers wrap a
 * Response in a Result or Maybe and pass it to the parser for that kind of response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Runtime.CompilerServices;
using log4net;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        #region Methods
        /// <summary>
        /// The incoming result is ignored; any call simply closes Link.
        /// </summary>
        private void DataAvailableOnDeviceHandler(Result result)
        {
            Link.Close();
        }

        public async Task<Result> ConnectDeviceAsync(CancellationToken cancellationToken)
        {
            // The read stops at the "<CFG_CONNECT>\r" terminator, and a timeout or read failure
            // becomes a failed Result logged through Log. Ensure then rejects any reply whose text
            // lacks the marker, so the returned Result only succeeds when the device answered the
            // connect command.
            return await Link.WriteAsync(ConnectCommand.Default, cancellationToken)
                .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(t => Link.ReadAsync(t, Encoding.ASCII.GetBytes("<CFG_CONNECT>\r")), Timeout, "Connect command timeout", cancellationToken).ToResult("Failed to get connect response", Log))
                .Ensure(
                    x => x.Text.Contains("<CFG_CONNECT>\r"), 
                    "While connecting to device, response to 'cfg_connect' was unexpected")
                .ConfigureAwait(false);
        }

        public async Task<Result<DeviceInfo>> GetDeviceInfoAsync(CancellationToken cancellationToken)
        {
            // WaitAsync takes no token, so cancellation reaches the internal call only after the
            // semaphore is acquired.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await GetDeviceInfoInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Releasing in finally keeps the semaphore free even when the internal call
                // throws.
                _semaphore.Release();
            }
        }

        public async Task<Result<DeviceInfo>> GetDeviceInfoFromPortAsync(string target, CancellationToken cancellationToken)
        {
            // Holds the same semaphore as GetDeviceInfoAsync, so the two never run over the link
            // at once.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await GetDeviceInfoFromPortInternal(target, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        internal static Maybe<List<ResponseValue>> GetResponseValues(Response response)
        {
            // A null response fails with "Corrupted response" before the parser is ever called.
            return response.ToResult()
                        .Ensure(
                            responseDefault => responseDefault != null,
                            "Corrupted response")
                        .OnSuccess(responseDefault => ReadConfigurationResponse.GetResponseValues(responseDefault));
        }

        internal static Result<int> GetResponseValue(Response response)
        {
            // Only the first parsed value is used and its text is parsed as an int; a value of "5"
            // yields Ok(5).
            return response.ToResult().OnSuccess(responseDefault => SetParametersResponse.GetResponseValues(responseDefault))
                .OnSuccess((List<ResponseValue> responsevalues) => responsevalues.FirstOrDefault().Value)
                .OnSuccess(value => int.Parse(value.ToString()));
        }

        internal static Maybe<SimOperationInfo> GetSimOperationValues(Response response)
        {
            return response.ToResult().OnSuccess(responseDefault => SimOperationResponse.GetResponseValues(responseDefault));
        }

        internal static Result<System.Collections.Generic.List<ResponseValue>> GetBleDiscoverInfo(
            AdvancedResponse response)
        {
            // The parsed list is wrapped in Ok with no further checks.
            List<ResponseValue> discoveredDevices = BleDiscoverResponse.GetValues(response);
            return Result.Ok(discoveredDevices);
        }

        private Task<Maybe<Response>> ReadLineAsync(CancellationToken token)
        {
            // Reads up to the carriage-return terminator, so each call yields one line.
            return Link.ReadAsync(token, new byte[] { (byte)'\r' });
        }
        #endregion
    }
}
