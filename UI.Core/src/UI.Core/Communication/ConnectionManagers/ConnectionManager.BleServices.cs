/*
 * Runs Bluetooth control and BLE service discovery requests over the shared Link, with each public
 * method holding _semaphore for its whole write-then-read exchange so that exchanges from
 * different callers cannot interleave on the link. The service reads follow a two-stage protocol:
 * an Ack response first announces how many more packets follow, and then exactly that many
 * responses are read and parsed into one flat list. Any failed step ends the call with that step's
 * error. The semaphore is always released in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Runtime.CompilerServices;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Sends a clear-paired-device command for the given address and then reads one response,
        /// which GetBluetoothControlInfo converts. The chain runs only as far as the first failure.
        /// The final conversion provides "Failed to get response" as the error when the chain
        /// yields no value.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ClearPairedDeviceByAddressAsync(string address, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The wait is not given cancellationToken, so cancellation only takes effect after the
            // lock is held.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await Link.WriteAsync(
                    BluetoothControlCommand.Create(BtCtrl.ClearPairedByAddress, address),
                    cancellationToken
                    ).OnSuccess(
                        () => Link.ReadAsync(cancellationToken)
                    ).OnSuccess(
                        response => GetBluetoothControlInfo(response)
                    ).ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reads device BLE services and characteristics
        /// </summary>
        /// <param name="address">Target address, leave null if reading the value of connected device</param>
        /// <param name="cancellationToken">Cancel token</param>
        /// <returns>List of values that represent the services and their characteristics</returns>
        public async Task<Result<List<ResponseValue>>> ReadBleServicesAsync(byte[] address, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // A command the factory cannot build becomes a failure here, before anything is
                // written to the link.
                var command = _commandFactory.CreateCommand(AdvancedCommand.CommandId.BleServicesRead, address, 30000).ToResult("Invalid command");
                if (command.IsFailure)
                    return Result.Fail<List<ResponseValue>>(command.Error);

                // The Ack read after the write holds the number of further responses. For example,
                // an Ack announcing 3 leads to three more reads in the loop below.
                var expectedPackets = await Link.WriteAsync(command.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(command.Value, AdvancedCommand.ResponseId.Ack, cancellationToken))
                    .OnSuccess(response => response.ToAdditionalResponsesCount(AdvancedCommand.ResponseId.Ack))
                    .ConfigureAwait(false);

                if (expectedPackets.IsFailure)
                    return Result.Fail<List<ResponseValue>>(expectedPackets.Error);

                Log.DebugFormat("Expected packets: {0}", expectedPackets.Value);

                var responseValues = new List<ResponseValue>();
                // If the Ack announces 0 packets, the loop does not run and an empty list is
                // returned as success.
                for (var i = 0; i < expectedPackets.Value; i++)
                {
                    // Each packet is read with the same command but without an expected response
                    // id, and its parsed values are appended in arrival order.
                    var read = await AdvancedReadInternal(command.Value, cancellationToken)
                        .OnSuccess(response =>
                        {
                            var parser = new BleServicesParser(response);
                            List<ResponseValue> values = parser.GetValue();
                            responseValues.AddRange(values);
                        }).ConfigureAwait(false);
                    // A failed packet read abandons the values already gathered and returns only
                    // the error.
                    if (read.IsFailure)
                        return Result.Fail<List<ResponseValue>>(read.Error);
                }

                return Result.Ok(responseValues);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// This overload takes no address and sends the V2 services command. Its responses are
        /// decoded by ParseBleServices, and each parse is its own chain step, so a failed parse
        /// stops the loop just like a failed read does.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> ReadBleServicesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = _commandFactory.CreateCommand(AdvancedCommand.CommandId.BleServicesReadV2, 30000).ToResult("Invalid command");

                var expectedPackets = await Link.WriteAsync(command.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(command.Value, AdvancedCommand.ResponseId.Ack, cancellationToken))
                    .OnSuccess(response => response.ToAdditionalResponsesCount(AdvancedCommand.ResponseId.Ack))
                    .ConfigureAwait(false);

                if (expectedPackets.IsFailure)
                    return Result.Fail<List<ResponseValue>>(expectedPackets.Error);

                Log.DebugFormat("Expected packets: {0}", expectedPackets.Value);

                var responseValues = new List<ResponseValue>();
                // As in the address overload, the Ack count sets how many responses are read.
                for (var i = 0; i < expectedPackets.Value; i++)
                {
                    var read = await AdvancedReadInternal(command.Value, cancellationToken)
                        .OnSuccess(response => ParseBleServices(response))
                        .OnSuccess(values => responseValues.AddRange(values))
                        .ConfigureAwait(false);
                    if (read.IsFailure)
                        return Result.Fail<List<ResponseValue>>(read.Error);
                }

                return Result.Ok(responseValues);
            }
            finally
            {
                // Releasing the semaphore in finally frees the link even when a read fails or an
                // exception is thrown.
                _semaphore.Release();
            }
        }
    }
}
