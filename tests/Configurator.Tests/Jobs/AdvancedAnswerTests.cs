using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Configurator.Tests.Support;
using DeviceSimulator;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums.AdvancedCommand;
using Xunit;
using static Configurator.Tests.Jobs.Results;

namespace Configurator.Tests.Jobs
{
    public class AdvancedAnswerTests
    {
        private static readonly System.Threading.CancellationToken None = System.Threading.CancellationToken.None;

        private static Response Answer(byte[] command, ushort id, byte[] payload, int crcError = 0)
        {
            var frame = command.Take(8).Concat(EndianBitConverter.GetBytes(id)).Concat(EndianBitConverter.GetBytes((ushort)payload.Length)).Concat(payload).ToArray();
            return new Response(frame.Concat(EndianBitConverter.GetBytes((ushort)(AdvancedCommand.Crc16(frame, 0, frame.Length) ^ crcError))).ToArray());
        }

        private static AdvancedResponse Echo(CommandId id, params byte[] payload) =>
            Answer(new AdvancedCommand(id, null).Command, (ushort)id, payload).ToAdvancedResponse(new[] { (ResponseId)id }).Value;

        [Fact]
        public void Frames_carry_header_payload_and_crc_and_answers_are_checked()
        {
            var first = new AdvancedCommand(CommandId.SetDout, new byte[] { 2, 1 });
            var second = new AdvancedCommand(CommandId.SetDout, null);
            var expected = new[] { ResponseId.Ack };

            Assert.Equal(new byte[] { 0x12, 0, 0, 0 }.Concat(first.RequestId).Concat(new byte[] { 0x01, 0x61, 0, 2, 2, 1 }), first.Command.Take(14));
            Assert.Equal(AdvancedCommand.Crc16(first.Command, 0, 14), EndianBitConverter.ToUInt16(first.Command, 14));
            Assert.Equal(0x31C3, AdvancedCommand.Crc16(Encoding.ASCII.GetBytes("123456789"), 0, 9));
            Assert.Equal(EndianBitConverter.ToUInt32(first.RequestId, 0) + 1, EndianBitConverter.ToUInt32(second.RequestId, 0));
            Assert.True(first.EncodedCommandCrcCorrect && first.HeaderResponseIdCorrect);

            Assert.Equal(new byte[] { 0, 3 }, Answer(first.Command, 0x8000, new byte[] { 0, 3 }).ToAdvancedResponse(expected).Value.PayloadBytes);
            Assert.Equal("Invalid CRC of the response", Answer(first.Command, 0x8000, new byte[] { 0, 3 }, 1).ToAdvancedResponse(expected).Error);
            Assert.Equal("Incomplete response", new Response(first.Command.Take(13).ToArray()).ToAdvancedResponse(expected).Error);
            Assert.Equal("Unexpected response 353", Answer(first.Command, 0x0161, new byte[0]).ToAdvancedResponse(expected).Error);
            Assert.Equal("Device refused the command: no output", Answer(first.Command, 0xFFFF, Encoding.ASCII.GetBytes("no output")).ToAdvancedResponse(expected).Error);
            Assert.Equal("Device received the command with an invalid CRC", Answer(first.Command, 0xFFFE, new byte[0]).ToAdvancedResponse(expected).Error);
        }

        [Fact]
        public async Task An_answer_to_another_command_fails_the_job()
        {
            using var peer = new TcpPeer(chunk => chunk[0] != 0x12 ? Encoding.ASCII.GetBytes("<CFG_INFO>:1,FMB,1,1\r")
                : Answer(chunk.Take(4).Concat(BitConverter.GetBytes(~BitConverter.ToInt32(chunk, 4))).ToArray(), 0x0101, new byte[] { 0, 1, 1, 4 }).Data);
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"00:11:22:33:44:55@127.0.0.1:{peer.Port}");
            var manager = ConnectionManager.CreateBlueTooth();

            Ok(await manager.Connect("00:11:22:33:44:55", None));
            Fails(await manager.GetInternalDeviceStatus(None), "Failed to get 257");
            manager.Link.Close();
        }

        [Fact]
        public async Task A_packet_lost_from_a_many_packet_answer_fails_the_job()
        {
            var countId = ResponseId.Ack;
            using var peer = new TcpPeer(chunk => chunk[0] != 0x12 ? Encoding.ASCII.GetBytes("<CFG_INFO>:1,FMB,1,1\r")
                : Answer(chunk, (ushort)countId, new byte[] { 0, 1 }).Data.Concat(Answer(chunk, (ushort)ResponseId.Ack, new byte[] { 1 }, 1).Data).ToArray());
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"00:11:22:33:44:55@127.0.0.1:{peer.Port}");
            var manager = ConnectionManager.CreateBlueTooth();
            Ok(await manager.Connect("00:11:22:33:44:55", None));

            Fails(await manager.ReadBleServicesAsync(new byte[6], None), "Invalid CRC");
            Fails(await manager.ReadBleServicesAsync(None), "Invalid CRC");
            Fails(await manager.ReadFirmwareOperationUpAsync(CommandId.ReadFirmwareOperation, None), "Invalid CRC");
            Fails(await manager.GetCaptureDump(None), "Invalid CRC");
            countId = ResponseId.AccReport;
            Fails(await manager.GetAccReportAsync(None), "Invalid CRC");
            manager.Link.Close();
        }

        [Fact]
        public void Bluetooth_control_and_ble_answers_parse_into_devices_and_services()
        {
            var paired = BluetoothControlInfo.Parse("PAIRED;AA:BB:CC:33:44:55,OBD dongle;AA:BB:CC:00:11:22,Headset\r").Value;
            Assert.Equal(("PAIRED", 2, "AA:BB:CC:00:11:22,Headset"), (paired.Status, paired.Devices.Count, paired.Devices[1]));
            Assert.Empty(BluetoothControlInfo.Parse("IDLE\r").Value.Devices);
            Assert.Equal("ERROR:wrong PIN", BluetoothControlInfo.Parse("ERROR:wrong PIN\r").Error);
            Assert.Equal("Empty bluetooth control answer", BluetoothControlInfo.Parse("\r").Error);

            var discovered = Echo(CommandId.BleDiscover, 2, 0xC1, 2, 3, 4, 5, 6, 0xC3, 2, (byte)'E', (byte)'Y', 0xD4, 0, 0, 0, 0, 1, 0xB3, 0);
            Assert.Equal(new[] { "0 C1:02:03:04:05:06,-61,EY", "1 D4:00:00:00:00:01,-77," }, BleDiscoverResponse.GetValues(discovered).Select(x => $"{x.Key} {x.Value}"));
            var services = Echo(CommandId.BleServicesRead, 0, 1, 0, 2, 0x18, 0x0F, 0, 2, 0x12, 2, 0x2A, 0x19, 0, 3, 0, 5);
            Assert.Equal(new[] { "1 180F:00", "2 2A19:12" }, new BleServicesParser(services).GetValue().Select(x => $"{x.Key} {x.Value}"));
        }

        [Fact]
        public async Task Downloads_come_in_chunks_and_a_lost_chunk_is_sent_again()
        {
            using var simulator = new Simulator(0);
            simulator.Start();
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", simulator.Setting.Substring("BLUETOOTH_STANDIN=".Length));
            var manager = ConnectionManager.CreateBlueTooth();
            var bytes = simulator.State.Files["/sd/dump/crash_0001.bin"];
            Ok(await manager.Connect(simulator.State.BluetoothAddress, None));

            var download = (await manager.ReadDownloadDataChunks("/sd/dump/crash_0001.bin", None, false)).Value;
            var chunk = (await manager.RepeatLastChunk(2, None)).Value;
            Ok(await manager.DownloadFileControl(true, None));
            Fails(await manager.ReadDownloadDataChunks("/sd/none", None, false), "Device cannot send the file (status 1)");
            manager.Link.Close();

            Assert.True(download.IsValid);
            Assert.Equal(3u, download.ExpectedChunkCount);
            Assert.Equal(bytes, download.FileBytes);
            Assert.Equal(bytes.Skip(512).Take(512), chunk.Data);
            var partial = new DownloadItem((uint)bytes.Length, 3, AdvancedCommand.Crc16(bytes, 0, bytes.Length));
            partial.AddChunk(new DownloadChunk(3, bytes.Skip(1024).ToArray()));
            partial.AddChunk(new DownloadChunk(1, bytes.Take(512).ToArray()));
            Assert.False(partial.IsValid);
            partial.AddChunk(chunk);
            Assert.True(partial.IsValid);
        }
    }
}
