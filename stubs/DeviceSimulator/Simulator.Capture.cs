// Stand-in for the device (a vehicle tracker): what it records. ".log:1" starts its log (a line "\n...\r" every 200 ms, from
// its state, kept in DeviceState.Log) on that link, ".log:0" stops it. Accelerometer: StartAcc 0141 [seconds 1] -> [0];
// it samples 25 times a second while the capture runs (up to those seconds) into DeviceState.AccSamples; StopAcc 0142 ends it;
// GetAccReport 0143 -> [count 2], then one answer a second: [UTC unix seconds 4][sample count 2] then [X 2][Y 2][Z 2] a sample.
// Records: GetReacordCount 0131 -> [count 4]; GetRecords 0132 -> [1] and a Records 8002 answer with the oldest record, or [0];
// ConfirmRecord 0133 drops the oldest record.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private readonly Dictionary<Connection, CancellationTokenSource> _logging = new();
        private (DateTime Start, int Seconds)? _acc;

        private void AddCaptureHandlers()
        {
            var s = State;
            _textHandlers[".log:"] = (c, line) =>
            {
                lock (_logging)
                {
                    if (_logging.Remove(c, out var running))
                        running.Cancel();
                    if (line.EndsWith(":1"))
                        _ = EmitLogAsync(c, _logging[c] = new CancellationTokenSource());
                }

                return null;
            };

            _advancedHandlers[0x0141] = (c, r) =>
            {
                StopAcc();
                s.AccSamples.Clear();
                _acc = r.Payload.Length == 1 && r.Payload[0] > 0 ? (DateTime.UtcNow, r.Payload[0]) : null;
                return new[] { Echo(r, new[] { (byte)(_acc == null ? 1 : 0) }) };
            };
            _advancedHandlers[0x0142] = (c, r) => Done(r, StopAcc);
            _advancedHandlers[0x0143] = (c, r) =>
            {
                StopAcc();
                var blocks = s.AccSamples.Select((x, i) => (x, i)).GroupBy(x => x.i / 25).Select(g => Be(new DateTimeOffset(g.First().x.Time).ToUnixTimeSeconds(), 4)
                    .Concat(Be(g.Count(), 2)).Concat(g.SelectMany(x => Be(x.x.X, 2).Concat(Be(x.x.Y, 2)).Concat(Be(x.x.Z, 2))))).ToList();
                return blocks.Select(x => Echo(r, x)).Prepend(Echo(r, Be(blocks.Count, 2)));
            };

            _advancedHandlers[0x0131] = (c, r) => new[] { Echo(r, Be(s.Records.Count, 4)) };
            _advancedHandlers[0x0132] = (c, r) => s.Records.Count == 0 ? new[] { Echo(r, new byte[] { 0 }) } : new[] { Echo(r, new byte[] { 1 }), Frame(r, RecordsId, s.Records[0]) };
            _advancedHandlers[0x0133] = (c, r) => s.Records.Count == 0 ? new[] { Error(r, "no record to confirm") } : Done(r, () => s.Records.RemoveAt(0));
        }

        private async Task EmitLogAsync(Connection connection, CancellationTokenSource logging)
        {
            try
            {
                while (!logging.IsCancellationRequested)
                {
                    await Task.Delay(200, logging.Token).ConfigureAwait(false);
                    var s = State;
                    var line = $"[{(long)(DateTime.UtcNow - s.StartedAt).TotalMilliseconds}] GSM {s.GsmLevel} {s.Operator}, GNSS {s.Satellites} sat, ext {s.ExternalMillivolts} mV, DIN {s.DinMask}, DOUT {s.DoutMask}";
                    lock (s.Log)
                        s.Log.Add(line);
                    await connection.Client.GetStream().WriteAsync(Ascii("\n" + line + "\r"), logging.Token).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
        }

        // Samples taken since StartAcc, 25 a second (one each 40 ms), a slow sway on X and Y and gravity on Z (mG).
        private void StopAcc()
        {
            if (_acc is not { } acc)
                return;
            _acc = null;
            var count = (int)(Math.Min((DateTime.UtcNow - acc.Start).TotalSeconds, acc.Seconds) * 25);
            var start = acc.Start.AddTicks(-(acc.Start.Ticks % TimeSpan.TicksPerSecond));
            for (var i = 0; i < count; i++)
                State.AccSamples.Add((start.AddMilliseconds(i * 40), (short)(200 * Math.Sin(i / 4.0)), (short)(150 * Math.Cos(i / 6.0)), (short)(1000 + i % 5)));
        }
    }
}
