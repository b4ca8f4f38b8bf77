// Stand-in for the device (a vehicle tracker): its files (DeviceState.Files). FileManagement 0171 payload
// [command 1: 1 download, 2 upload, 3 delete][parameter count 1], parameters [id 1: 1 path, 2 download, 3 size, 4 chunk size][length 2 BE][value].
// Download 1 = the dump list (Ack [count 2], then the lines "<dump folder>\n<name>\n..." in 0171 answers); download 2/3/4 = the
// path of the root certificate / device certificate / private key; a path = [status][size 4][chunks 4][CRC 2], then
// 0174 answers [chunk 4][data]; FileRepeat 0175 [02][chunk 4] sends a chunk again. Upload: [0][packets before each ack 2],
// then FileDataPacket 0174 [packet 4][data]: the device answers every N-th packet, the last one and a resent one with
// [code 1: 0 ok, 1 file complete, 2 resend, 3 data error][packet 4]. Uploads go to /cert/<name>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private const int ChunkSize = 512;
        private (string Path, long Size, int Chunk, SortedDictionary<long, byte[]> Packets) _upload;
        private byte[] _download;

        private void AddFileHandlers()
        {
            _advancedHandlers[0x0171] = FileManagement;
            _advancedHandlers[0x0174] = (c, r) => ReceivePacket(r);
            _advancedHandlers[0x0175] = (c, r) => r.Payload.Length == 5 && _download != null && FromBe(r.Payload, 1, 4) is var n && n >= 1 && (n - 1) * ChunkSize < Math.Max(1, _download.Length)
                ? new[] { Chunk(r, n) } : new[] { Error(r, "no such chunk") };
            _advancedHandlers[0x0176] = (c, r) => null;
        }

        private IEnumerable<byte[]> FileManagement(Connection connection, AdvancedRequest request)
        {
            var p = request.Payload;
            var parameters = new Dictionary<int, byte[]>();
            for (int i = 0, offset = 2; i < (p.Length > 1 ? p[1] : 0) && offset + 3 <= p.Length; i++, offset += 3 + (int)FromBe(p, offset + 1, 2))
                parameters[p[offset]] = p.Skip(offset + 3).Take((int)FromBe(p, offset + 1, 2)).ToArray();
            var path = parameters.TryGetValue(1, out var bytes) ? Encoding.ASCII.GetString(bytes) : null;
            var files = State.Files;

            switch (p.Length > 0 ? p[0] : 0)
            {
                case 1 when parameters.TryGetValue(2, out var what) && what.Length == 1 && what[0] == 1:
                    var list = Ascii(string.Join("\n", files.Keys.Where(x => x.StartsWith(State.DumpFolder)).Select(x => x.Substring(State.DumpFolder.Length)).Prepend(State.DumpFolder)));
                    var parts = list.Chunk(64).ToList();
                    return parts.Select(x => Echo(request, x)).Prepend(Frame(request, AckId, Be(parts.Count, 2)));
                case 1 when parameters.TryGetValue(2, out var kind) && kind.Length == 1:
                    return new[] { Echo(request, Ascii(files.Keys.FirstOrDefault(x => x.StartsWith("/cert/") && CertificateKind(x) == kind[0]) ?? "")) };
                case 1 when path != null:
                    if (!files.TryGetValue(path, out var file))
                        return new[] { Echo(request, new byte[] { 1 }) };
                    _download = file;
                    var chunks = (file.Length + ChunkSize - 1) / ChunkSize;
                    return Enumerable.Range(1, chunks).Select(n => Chunk(request, n))
                        .Prepend(Echo(request, new byte[] { 0 }.Concat(Be(file.Length, 4)).Concat(Be(chunks, 4)).Concat(Be(Crc16(file), 2))));
                case 2 when path != null && parameters.TryGetValue(3, out var size) && parameters.TryGetValue(4, out var chunk):
                    _upload = ("/cert/" + path, FromBe(size, 0, size.Length), (int)FromBe(chunk, 0, chunk.Length), new SortedDictionary<long, byte[]>());
                    return new[] { Echo(request, new byte[] { 0 }.Concat(Be(State.PacketsBeforeAck, 2))) };
                case 3 when path != null:
                    return new[] { Echo(request, files.Remove(path) ? Ascii("\0deleted") : Ascii("\u0001no such file")) };
                default:
                    return new[] { Error(request, "invalid file management request") };
            }
        }

        // Files in /cert/: 2 root certificate (name with "root" or "ca"), 4 private key (name with "key"), 3 device certificate.
        private static int CertificateKind(string path)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
            return name.Contains("key") ? 4 : name.Contains("root") || name.StartsWith("ca") ? 2 : 3;
        }

        private byte[] Chunk(AdvancedRequest request, long number) =>
            Frame(request, 0x0174, Be(number, 4).Concat(_download.Skip((int)(number - 1) * ChunkSize).Take(ChunkSize)).ToArray());

        private IEnumerable<byte[]> ReceivePacket(AdvancedRequest request)
        {
            var upload = _upload;
            if (upload.Path == null || request.Payload.Length < 4)
                return new[] { Error(request, "no upload in progress") };

            var number = FromBe(request.Payload, 0, 4);
            var resent = number < upload.Packets.Keys.DefaultIfEmpty(0).Max();
            if (number == State.LosePacket)
                State.LosePacket = 0;
            else
                upload.Packets[number] = request.Payload[4..];

            var total = (upload.Size + upload.Chunk - 1) / upload.Chunk;
            if (!resent && number != total && (State.PacketsBeforeAck == 0 || number % State.PacketsBeforeAck != 0))
                return null;

            var missing = Enumerable.Range(1, (int)Math.Max(number, upload.Packets.Keys.DefaultIfEmpty(0).Max())).FirstOrDefault(x => !upload.Packets.ContainsKey(x));
            var data = upload.Packets.Values.SelectMany(x => x).ToArray();
            var code = missing > 0 ? 2 : upload.Packets.Count < total ? 0 : data.Length == upload.Size ? 1 : 3;
            if (code == 1)
                State.Files[upload.Path] = data;
            if (code != 2 && code != 0)
                _upload = default;
            return new[] { Echo(request, Be(code, 1).Concat(Be(missing, 4))) };
        }
    }
}
