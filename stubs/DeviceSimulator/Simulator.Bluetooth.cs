// Stand-in for the device (a vehicle tracker): its Bluetooth module. Text commands ".bt_scan:<n>[,arg]" (0 state, 1 start,
// 2 stop, 3 discoverable), ".bt_ctrl:<n>[,arg]" (0 discovered, 1 paired, 2 clear all, 3 clear one), ".bt_pair:<n>[,arg]"
// (0 start pairing with an address, 1 status, 2 PIN), answered "<status>[;<address>,<name>]...\r" or "ERROR:<reason>\r".
// BLE: BleDiscover 0151 -> [count 1] then [address 6][RSSI 1][name length 1][name]; BleServicesRead 0152 (address) and
// BleServicesReadV2 0153 (the first device) -> Ack [count 2] then one echo a service: [handle 2][properties 1][UUID length 1][UUID].
using System.Collections.Generic;
using System.Linq;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private void AddBluetoothHandlers()
        {
            var s = State;
            _textHandlers[".bt_scan:"] = (c, line) => BluetoothAnswer(line, (code, arg) => code switch
            {
                0 => s.Scanning ? "SCANNING" : "IDLE",
                1 => Scan(true),
                2 => Scan(false),
                3 when arg == "255" => Discoverable(),
                _ => null
            });
            _textHandlers[".bt_ctrl:"] = (c, line) => BluetoothAnswer(line, (code, arg) => code switch
            {
                0 => List("OK", s.Discovered),
                1 => List("OK", s.Paired),
                2 => Clear(s.Paired.RemoveAll(x => true), true),
                3 => Clear(s.Paired.RemoveAll(x => x.Address == arg), false),
                _ => null
            });
            _textHandlers[".bt_pair:"] = (c, line) => BluetoothAnswer(line, (code, arg) => code switch
            {
                0 => s.Discovered.Any(x => x.Address == arg) ? Pairing(arg, "PIN_REQUIRED") : "ERROR:device not discovered",
                1 => List(s.PairingStatus, s.Discovered.Where(x => x.Address == s.PairingAddress).ToList()),
                2 when s.PairingStatus != "PIN_REQUIRED" => "ERROR:no pairing in progress",
                2 when s.Nearby.First(x => x.Address == s.PairingAddress).Pin != arg => Pairing(s.PairingAddress, "FAILED"),
                2 => Paired(),
                _ => null
            });

            _advancedHandlers[0x0151] = (c, r) => new[] { Echo(r, new[] { (byte)s.BleDevices.Count }.Concat(s.BleDevices.SelectMany(d =>
                d.Address.Append((byte)d.Rssi).Append((byte)d.Name.Length).Concat(Ascii(d.Name))))) };
            _advancedHandlers[0x0152] = BleServices;
            _advancedHandlers[0x0153] = BleServices;

            string Scan(bool on)
            {
                s.Scanning = on;
                if (on)
                {
                    s.Discovered.Clear();
                    s.Discovered.AddRange(s.Nearby.Select(x => (x.Address, x.Name)));
                }

                return on ? "SCANNING" : "IDLE";
            }

            string Discoverable()
            {
                s.Discoverable = true;
                return "DISCOVERABLE";
            }

            string Clear(int removed, bool all) => removed > 0 || all ? List("OK", s.Paired) : "ERROR:not paired";

            string Pairing(string address, string status)
            {
                s.PairingAddress = address;
                s.PairingStatus = status;
                return status == "FAILED" ? "ERROR:wrong PIN, pairing failed" : List(status, s.Discovered.Where(x => x.Address == address).ToList());
            }

            string Paired()
            {
                var device = s.Discovered.First(x => x.Address == s.PairingAddress);
                s.Paired.RemoveAll(x => x.Address == device.Address);
                s.Paired.Add(device);
                return Pairing(device.Address, "PAIRED");
            }
        }

        private static byte[] BluetoothAnswer(string line, System.Func<int, string, string> answer)
        {
            var fields = line.Substring(line.IndexOf(':') + 1).Split(',', 2);
            var text = int.TryParse(fields[0], out var code) ? answer(code, fields.Length > 1 ? fields[1] : null) : null;
            return Ascii((text ?? $"ERROR:unknown command {line}") + "\r");
        }

        private static string List(string status, List<(string Address, string Name)> devices) =>
            string.Join(";", new[] { status }.Concat(devices.Select(x => $"{x.Address},{x.Name}")));

        private IEnumerable<byte[]> BleServices(Connection connection, AdvancedRequest request)
        {
            var device = State.BleDevices.FirstOrDefault(x => request.Payload.Length == 0 || x.Address.SequenceEqual(request.Payload));
            if (device.Address == null)
                return new[] { Error(request, $"unknown BLE device {System.BitConverter.ToString(request.Payload)}") };

            var services = device.Services.Select((x, i) => (x, group: device.Services.Take(i + 1).Count(y => y.Properties == 0))).GroupBy(x => x.group).ToList();
            return new[] { Frame(request, AckId, Be(services.Count, 2)) }.Concat(services.Select(g =>
                Echo(request, g.SelectMany(e => Be(e.x.Handle, 2).Append(e.x.Properties).Append((byte)e.x.Uuid.Length).Concat(e.x.Uuid)))));
        }
    }
}
