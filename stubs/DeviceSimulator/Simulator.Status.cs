// Stand-in for the device (a vehicle tracker): status reads, counter resets, SD card format, sensor id lists and digital
// outputs, all from DeviceState. Status payloads are records [field id 2 BE][length 1][value: unsigned BE or ASCII]:
// GetStatusData 0101 fields 1-13, RequestIoInfo 0102 fields 20-22, RequestObdInfo 0103 fields 30-33, RequestLvcanInfo 0104 fields 1-7;
// ReadFirmwareOperation 0105: Ack [count 2 BE], then one echo a record (firmware version 13, uptime 11). Sensor configuration:
// RequestSensorConfiguration 0113 [sensor id 1] -> echo with its bytes; SetSensorConfiguration 0114 [sensor id 1][bytes] stores them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private void AddStatusHandlers()
        {
            var s = State;
            _advancedHandlers[0x0101] = (c, r) => new[] { Echo(r, Field(1, s.GsmLevel, 1).Concat(Field(2, s.Operator)).Concat(Field(3, s.GnssState, 1))
                .Concat(Field(4, s.Satellites, 1)).Concat(Field(5, s.ExternalMillivolts, 2)).Concat(Field(6, s.BatteryMillivolts, 2))
                .Concat(Field(7, s.SentBytes, 4)).Concat(Field(8, s.ReceivedBytes, 4)).Concat(Field(9, s.SentSms, 2)).Concat(Field(10, s.ReceivedSms, 2))
                .Concat(Field(11, (long)(DateTime.UtcNow - s.StartedAt).TotalSeconds, 4)).Concat(Field(12, SdCardBytes(), 4)).Concat(Field(13, s.FirmwareVersion))) };
            _advancedHandlers[0x0102] = (c, r) => new[] { Echo(r, Field(20, s.DinMask, 1).Concat(Field(21, s.DoutMask, 1)).Concat(Field(22, s.Ain1Millivolts, 2))) };
            _advancedHandlers[0x0103] = (c, r) => new[] { Echo(r, Field(30, s.ObdConnected ? 1 : 0, 1).Concat(Field(31, s.Speed, 1)).Concat(Field(32, s.Rpm, 2)).Concat(Field(33, s.Vin))) };
            _advancedHandlers[0x0104] = (c, r) => new[] { Echo(r, Field(1, s.LvcanConnected ? 1 : 0, 1).Concat(Field(2, s.LvcanProgram, 2)).Concat(Field(3, s.Speed, 1))
                .Concat(Field(4, s.FuelLevel, 2)).Concat(Field(5, s.Rpm, 2)).Concat(Field(6, s.MileageMeters, 4)).Concat(Field(7, s.LvcanFirmware))) };
            _advancedHandlers[0x0105] = (c, r) => new[] { Frame(r, AckId, Be(2, 2)), Echo(r, Field(13, s.FirmwareVersion)), Echo(r, Field(11, (long)(DateTime.UtcNow - s.StartedAt).TotalSeconds, 4)) };
            foreach (var sensorType in s.SensorIds.Keys)
                _advancedHandlers[(ushort)sensorType] = (c, r) => new[] { Echo(r, s.SensorIds[sensorType]) };
            _advancedHandlers[0x0113] = (c, r) => new[] { r.Payload.Length == 1 && s.SensorConfigurations.TryGetValue(r.Payload[0], out var configuration)
                ? Echo(r, configuration) : Error(r, $"no sensor {r.Payload.FirstOrDefault()}") };
            _advancedHandlers[0x0114] = (c, r) => r.Payload.Length < 2 || !s.SensorConfigurations.ContainsKey(r.Payload[0])
                ? new[] { Error(r, $"no sensor {r.Payload.FirstOrDefault()}") } : Done(r, () => s.SensorConfigurations[r.Payload[0]] = r.Payload[1..]);

            _advancedHandlers[0x0121] = (c, r) => Done(r, () => s.Files.Keys.Where(x => x.StartsWith("/sd/")).ToList().ForEach(x => s.Files.Remove(x)));
            _advancedHandlers[0x0122] = (c, r) => Done(r, () => s.SentBytes = 0);
            _advancedHandlers[0x0123] = (c, r) => Done(r, () => s.ReceivedBytes = 0);
            _advancedHandlers[0x0124] = (c, r) => Done(r, () => s.SentSms = 0);
            _advancedHandlers[0x0125] = (c, r) => Done(r, () => s.ReceivedSms = 0);
            _advancedHandlers[0x0161] = (c, r) => r.Payload.Length != 2 || r.Payload[0] < 1 || r.Payload[0] > s.DoutCount
                ? new[] { Error(r, $"no digital output {(r.Payload.Length > 0 ? r.Payload[0] : 0)}") }
                : Done(r, () => s.DoutMask = r.Payload[1] == 1 ? s.DoutMask | 1 << (r.Payload[0] - 1) : s.DoutMask & ~(1 << (r.Payload[0] - 1)));
        }

        private long SdCardBytes() => State.Files.Where(x => x.Key.StartsWith("/sd/")).Sum(x => (long)x.Value.Length);

        // A command that only acts: the echo carries its payload back.
        private static IEnumerable<byte[]> Done(AdvancedRequest request, Action action)
        {
            action();
            return new[] { Echo(request, request.Payload) };
        }

        private static IEnumerable<byte> Field(int id, long value, int length) => Be(id, 2).Append((byte)length).Concat(Be(value, length));

        private static IEnumerable<byte> Field(int id, string text) => Be(id, 2).Append((byte)text.Length).Concat(Ascii(text));
    }
}
