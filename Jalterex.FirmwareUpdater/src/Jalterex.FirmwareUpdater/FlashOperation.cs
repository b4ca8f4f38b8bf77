/*
 * Flashes a firmware file to a device over a port as a fixed sequence of stages, each reporting
 * its start, success, failure or error through the shared events object. TryExecute opens the port
 * and waits for a device, then stores the device's type on the port. It builds packets from the
 * file for that type and switches the device into boot mode. It then sends the header packet, the
 * middle data packets, an end-of-transmission marker and the last packet, closes the port and
 * waits for the device to reappear. The packet list is shared state: the packet-creation stage
 * fills it and each transmit stage reads it, so the stages depend on this order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Runtime.CompilerServices;
using Jalterex.Firmware;
using Jalterex.FirmwareUpdater.Events;

namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// The result is true only when every stage in TryExecute succeeds; the first stage that
    /// returns false ends the sequence.
    /// </summary>
    internal sealed class FlashOperation : Operation<bool>
    {
        private readonly FlashOperationEvents _events;
        private readonly string _filename;
        private readonly FrameContainer _container;

        /// <summary>
        /// Index 0 is the header, the last index is the packet sent after end-of-transmission, and
        /// everything between is data.
        /// </summary>
        private IList<PacketBuffer> _packets;

        public FlashOperation(
            string filename,
            FrameContainer container,
            FlashOperationEvents events)
        {
            _filename = filename ?? throw new ArgumentNullException(nameof(filename));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _events = events ?? throw new ArgumentNullException(nameof(events));
        }

        private Task<bool> TryOpen(IPort handler, CancellationToken cancellationToken)
        {
            // The cancellation token is not passed to the open call.
            return _events.Execute(FlashOperationState.OpenPort, x => PortOpenAsync.OpenAsync(x), handler);
        }

        private Task<bool> TryCreatePackets(IPort handler, CancellationToken cancellationToken)
        {
            _packets = null; // Clearing is important when executing operation multiple times.
            // The tuple carries this instance and the port into the lambda, which runs
            // CreatePackets synchronously and wraps its bool in a completed task.
            return _events.Execute(FlashOperationState.CreatePackets, x => Task.FromResult(x.Item1.CreatePackets(x.Item2)), (this, handler));
        }

        private bool CreatePackets(IPort handler)
        {
            // Packets are built for the device type stored on the port, so this must run after
            // SetDeviceType in TryExecute.
            var result = PacketBuffer.FromFile(handler.DeviceType, _filename, _container.Image);
            _packets = result;
            // A null or empty list fails the stage. With exactly one packet, index 0 is both
            // header and last packet, and the data loop sends nothing.
            return result != null && result.Count > 0;
        }

        private Task<bool> TryEnterBootMode(IPort handler, int timeout, CancellationToken cancellationToken)
        {
            async Task<bool> Action(IPort x)
            {
                // The argument 3 goes to the operation's constructor unchanged.
                var operation = new EnterBootModeOperation(3);
                var result = await x.ExecuteAsync(operation, timeout, cancellationToken).ConfigureAwait(false);
                // Only the Ok result counts as success; any other result fails the stage.
                return result == EnterBootModeOperation.Result.Ok;
            }

            return _events.Execute(FlashOperationState.EnterBootMode, Action, handler);
        }

        private Task<bool> TryTransmitHeader(IPort handler, int timeout, CancellationToken cancellationToken)
        {
            // The header expects an AckWithC reply, unlike the plain Ack expected for data and the
            // last packet.
            var operation = new TransmitPacketOperation(_packets[0], PacketOperationResult.AckWithC);
            return _events.Execute(FlashOperationState.Header, x => x.Item1.ExecuteAsync(x.Item2, timeout, cancellationToken), (handler, operation));
        }

        private async Task<bool> TryTransmitData(IPort handler, int timeout, CancellationToken cancellationToken)
        {
            // This stage raises its own events instead of going through Execute, so it can report
            // progress after each packet.
            _events.RaiseStart(FlashOperationState.Transmit);

            try
            {
                var packets = _packets;
                var lastIndex = packets.Count - 1;
                // For 5 packets, lastIndex is 4 and the loop sends indexes 1 to 3, reporting
                // progress 0, 1 and 2 against a maximum of 2.
                var progressMaximum = lastIndex - 1;

                // NOTE: Skipping first and last packets.
                // Index zero is a header, and it is transmitted separately.
                // Last index is transferred at 'last packet stage'.
                for (int i = 1; i < lastIndex; i++)
                {
                    var result = await handler.ExecuteAsync(new TransmitPacketOperation(packets[i], PacketOperationResult.Ack), timeout, cancellationToken).ConfigureAwait(false);
                    // The first unacknowledged packet aborts the stage with no retry.
                    if (!result)
                    {
                        _events.RaiseFailed(FlashOperationState.Transmit);
                        return false;
                    }

                    _events.RaiseProgress(FlashOperationState.Transmit, i - 1, progressMaximum);
                }

                _events.RaiseCompleted(FlashOperationState.Transmit);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions, cancellation included, are reported as errors and turned into false
                // rather than rethrown.
                _events.RaiseError(FlashOperationState.Transmit, ex);
                return false;
            }
        }

        private Task<bool> TryTransmitEndOfTransmission(IPort handler, int timeout, CancellationToken cancellationToken)
        {
            var operation = new TransmitEndOfTransmissionOperation();
            return _events.Execute(FlashOperationState.EndOfTransmission, x => x.ExecuteAsync(operation, timeout, cancellationToken), handler);
        }

        private Task<bool> TryTransmitLastPacket(IPort handler, int timeout, CancellationToken cancellationToken)
        {
            var packets = _packets;
            var operation = new TransmitPacketOperation(packets[packets.Count - 1], PacketOperationResult.Ack);
            return _events.Execute(FlashOperationState.LastPacket, x => x.Item1.ExecuteAsync(x.Item2, timeout, cancellationToken), (handler, operation));
        }

        private Task<bool> TryClose(IPort handler, CancellationToken cancellationToken)
        {
            return _events.Execute(FlashOperationState.ClosePort, async x =>
            {
                // CancellationToken.None keeps the close from being skipped when the caller has
                // cancelled.
                await x.CloseAsync(CancellationToken.None).ConfigureAwait(false);
                return true;
            }, handler);
        }

        private Task<bool> TryWaitForPortArrival(IPort port, Device device, CancellationToken cancellationToken)
        {
            async Task<bool> Action((IPort Port, Device Device, CancellationToken CancellationToken) x)
            {
                try
                {
                    // A fixed five-second pause precedes the device wait; cancelling during it
                    // throws, which the catch below turns into false.
                    await Task.Delay(5000, x.CancellationToken).ConfigureAwait(false);

                    // Unlike the first wait in TryExecute, which passes null, this passes the
                    // device found earlier.
                    var arrived = await WaitForDeviceOperator.WaitForDeviceAsync(x.Port, x.Device, x.CancellationToken).ConfigureAwait(false);
                    return arrived != null;
                }
                catch
                {
                    return false;
                }
            }

            return _events.Execute(FlashOperationState.WaitForRestart, Action, (port, device, cancellationToken));
        }

        public override async Task<bool> TryExecute(IPort port, int timeout, CancellationToken cancellationToken)
        {
            try
            {
                _events.RaiseStarted();

                if (!await TryOpen(port, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                // A null result ends the operation without raising a stage failure.
                var device = await WaitForDeviceOperator.WaitForDeviceAsync(port, null, cancellationToken).ConfigureAwait(false);
                if (device == null)
                {
                    return false; // Device was not found in allocated time / was removed.
                }

                // This must precede TryCreatePackets, which reads the device type from the port.
                port.SetDeviceType(device.Type);

                if (!await TryCreatePackets(port, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                // Boot mode and all transmit stages use an infinite timeout, so only the
                // cancellation token bounds them.
                if (!await TryEnterBootMode(port, Timeout.Infinite, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                if (!await TryTransmitHeader(port, Timeout.Infinite, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                if (!await TryTransmitData(port, Timeout.Infinite, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                if (!await TryTransmitEndOfTransmission(port, Timeout.Infinite, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                if (!await TryTransmitLastPacket(port, Timeout.Infinite, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                // Closing here is a reported stage of its own; the finally block closes the port
                // again.
                if (!await TryClose(port, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                if (!await TryWaitForPortArrival(port, device, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                return true;
            }
            finally
            {
                // We want to close the port no matter what.
                await port.CloseAsync(CancellationToken.None).ConfigureAwait(false);

                // Raised on every exit path, after the port close, including when a stage failed
                // or threw.
                _events.RaiseFinished();
            }
        }
    }
}
