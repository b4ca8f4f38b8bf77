// Stand-in for the device (a vehicle tracker): its firmware side. Device info (".tst_device_info", ".tst_imei",
// "$SMSTA" on TSM devices), the query whether a container fits (".query_update:<container version>,<device id>,<spec id>"),
// boot mode (".run_uart_boot_mode", answered by "CCCC"), and the YMODEM receiver: it acknowledges each block,
// and after the closing block it takes the image's first line as its new firmware version and restarts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jalterex.FirmwareUpdater;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private const byte Soh = 0x01, Stx = 0x02, Eot = 0x04, Ack = 0x06, Nak = 0x15, Can = 0x18, C = (byte)'C';

        private void AddFirmwareHandlers()
        {
            _textHandlers[".tst_device_info"] = (c, line) => State.Type == DeviceType.TSM
                ? null
                : Ascii($"tst:{(State.Type == DeviceType.AT ? "at" : "fm")}_device_inf:{State.FirmwareVersion}\r\n");
            _textHandlers[".tst_imei"] = (c, line) => State.Type == DeviceType.TSM ? null : Ascii($"tst:imei:{State.Imei}\r\n");
            _textHandlers["$SMSTA,"] = (c, line) => State.Type != DeviceType.TSM
                ? null
                : line.EndsWith(",1") ? Ascii($"$SMRSP,STA,1,{State.Imei}*\r\n")
                : Ascii($"$SMRSP,STA,0,{State.FirmwareVersion.Replace('.', ',')}*\r\n");
            _textHandlers[".query_update:"] = QueryUpdate;
            _textHandlers[".run_uart_boot_mode"] = (c, line) =>
            {
                c.Boot = new FirmwareReceiver();
                return Ascii("CCCC");
            };
        }

        // The device takes containers of format 2.0 or later, made for its device id, for its spec id or for any (0).
        private byte[] QueryUpdate(Connection connection, string line)
        {
            var fields = line.Substring(line.IndexOf(':') + 1).Split(',');
            var answer = fields.Length != 3 || !Version.TryParse(fields[0], out var version) || version < new Version(2, 0) ? "wrong_version"
                : !int.TryParse(fields[1], out var deviceId) || deviceId != State.DeviceId ? "wrong_device_id"
                : !int.TryParse(fields[2], out var specId) || (specId != 0 && specId != State.SpecId) ? "wrong_spec_id"
                : "ok";
            return Ascii($"query_update:{answer}\r\n");
        }

        private int ReceivePacket(Connection connection, List<byte> buffer, out byte[] reply)
        {
            var receiver = connection.Boot;
            reply = null;

            if (buffer[0] == Eot && receiver.Data != null)
            {
                if (++receiver.EndsOfTransmission == 1)
                {
                    reply = new[] { Nak };
                    return 1;
                }

                receiver.Image = receiver.Data.ToArray().Take(receiver.Size).ToArray();
                receiver.Data = null;
                reply = new[] { Ack, C };
                return 1;
            }

            if (buffer[0] != Soh && buffer[0] != Stx)
                return 1;

            var size = buffer[0] == Soh ? 128 : 1024;
            if (buffer.Count < size + 5)
                return 0;

            var data = buffer.GetRange(3, size).ToArray();
            if ((buffer[1] ^ buffer[2]) != 0xFF || (buffer[size + 3] << 8 | buffer[size + 4]) != Crc16(data))
            {
                reply = new[] { Nak };
            }
            else if (receiver.Data != null && buffer[1] == receiver.Next)
            {
                receiver.Data.Write(data);
                receiver.Next++;
                reply = new[] { Ack };
            }
            else if (receiver.Data != null && buffer[1] == (byte)(receiver.Next - 1))
            {
                reply = new[] { Ack };
            }
            else if (receiver.Data == null && buffer[1] == 0 && data[0] != 0)
            {
                var header = Encoding.ASCII.GetString(data).Split('\0');
                receiver.Size = int.Parse(header[1].Split(' ')[0]);
                receiver.Data = new MemoryStream();
                receiver.Next = 1;
                receiver.EndsOfTransmission = 0;
                reply = new[] { Ack, C };
            }
            else if (receiver.Data == null && buffer[1] == 0 && receiver.Image != null)
            {
                var end = Array.IndexOf(receiver.Image, (byte)'\n');
                State.FirmwareVersion = Encoding.ASCII.GetString(receiver.Image, 0, end < 0 ? receiver.Image.Length : end).Trim();
                connection.Boot = null;
                connection.Restart = true;
                reply = new[] { Ack };
            }
            else
            {
                connection.Boot = null;
                reply = new[] { Can, Can };
            }

            return size + 5;
        }

        private static int Crc16(byte[] data)
        {
            var crc = 0;
            foreach (var b in data)
            {
                crc ^= b << 8;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
            }

            return crc & 0xFFFF;
        }
    }
}
