// Stand-in for the device (a vehicle tracker): the advanced (binary) commands. It checks each frame's CRC (a bad one
// is answered by InvalidCrcError FFFE), hands the command to the handler registered for its command id (none: Error FFFF
// with the reason), and sends the frames the handler returns; each answer repeats the command's protocol and request ids.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private const ushort AckId = 0x8000, RecordsId = 0x8002, InvalidCrcId = 0xFFFE, ErrorId = 0xFFFF;

        // Command id -> handler; a handler returns the answer frames (Echo / Frame / Error), none for a command the device doesn't answer.
        private readonly Dictionary<ushort, Func<Connection, AdvancedRequest, IEnumerable<byte[]>>> _advancedHandlers = new();

        private void AddAdvancedHandlers() => _binaryHandlers[0x12000000] = (connection, frame) =>
        {
            var request = new AdvancedRequest(frame, (ushort)(frame[8] << 8 | frame[9]), frame[12..^2]);
            var answers = Crc16(frame[..^2]) != (frame[^2] << 8 | frame[^1]) ? new[] { Frame(request, InvalidCrcId, Array.Empty<byte>()) }
                : _advancedHandlers.TryGetValue(request.CommandId, out var handler) ? handler(connection, request) ?? Enumerable.Empty<byte[]>()
                : new[] { Error(request, $"unknown command 0x{request.CommandId:X4}") };
            var reply = answers.SelectMany(x => x).ToArray();
            return reply.Length > 0 ? reply : null;
        };

        private static byte[] Frame(AdvancedRequest request, ushort id, byte[] payload)
        {
            var frame = request.Frame.Take(8).Concat(Be(id, 2)).Concat(Be(payload.Length, 2)).Concat(payload).ToArray();
            return frame.Concat(Be(Crc16(frame), 2)).ToArray();
        }

        private static byte[] Echo(AdvancedRequest request, IEnumerable<byte> payload) => Frame(request, request.CommandId, payload.ToArray());

        private static byte[] Error(AdvancedRequest request, string reason) => Frame(request, ErrorId, Ascii(reason));

        private static byte[] Be(long value, int length) => Enumerable.Range(0, length).Select(i => (byte)(value >> 8 * (length - 1 - i))).ToArray();

        private static long FromBe(byte[] bytes, int offset, int length) => bytes.Skip(offset).Take(length).Aggregate(0L, (n, b) => n << 8 | b);
    }
}
