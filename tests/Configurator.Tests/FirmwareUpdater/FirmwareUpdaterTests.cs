using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Tests.Support;
using DeviceSimulator;
using Jalterex.Firmware;
using Jalterex.FirmwareUpdater;
using Jalterex.FirmwareUpdater.Events;
using Xunit;

namespace Configurator.Tests.FirmwareUpdater
{
    public class FirmwareUpdaterTests
    {
        private const string Imei = "352093081234567";

        private static Simulator StartDevice()
        {
            var simulator = new Simulator(0, new DeviceState { Imei = Imei, FirmwareVersion = "03.27.07", DeviceId = 3 });
            simulator.Start();
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", simulator.Setting.Substring("BLUETOOTH_STANDIN=".Length));
            return simulator;
        }

        private static IPort Port() => PortFactory.Default.Create("00:11:22:33:44:55", DeviceType.FMB);

        private static string ContainerFile(string header, string image)
        {
            var path = Path.Combine(Path.GetTempPath(), $"fw-{Guid.NewGuid():N}.bin");
            File.WriteAllText(path, $"version=2.0\n{header}\n\n{image}");
            return path;
        }

        [Fact]
        public async Task Container_made_for_the_device_is_validated_and_flashed_and_the_device_restarts_with_its_version()
        {
            using var device = StartDevice();
            var port = Port();
            var info = await port.DeviceInfoAsync();
            Assert.Equal((DeviceType.FMB, "03.27.07", Imei), (info.Type, info.VersionText, info.IMEI));

            var file = ContainerFile($"device_id=3\ndevices={Imei}\nfirmwares=03.27.07,03.27.08", "03.28.01\n" + new string('x', 3000));
            var container = ContainerLoader.FromFile(file);
            await port.ValidateVersionAsync(info, container);

            var events = new FlashOperationEvents();
            var seen = new List<FlashOperationEventArgs>();
            events.Notification += (o, e) => seen.Add(e);
            await port.FlashAsync(file, container, events);

            Assert.Equal(3, seen.FindAll(e => e is FlashOperationProgressEventArgs { State: FlashOperationState.Transmit, Count: 3 }).Count);
            Assert.Contains(seen, e => e is FlashOperationCompletedEventArgs { State: FlashOperationState.WaitForRestart });
            Assert.Equal("03.28.01", (await port.DeviceInfoAsync()).VersionText);
        }

        [Theory]
        [InlineData("device_id=3\ndevices=352093081111111", ValidateVersionError.NotAllowedImei)]
        [InlineData("device_id=3\nfirmwares=03.20.00", ValidateVersionError.NotAllowedVersion)]
        [InlineData("spec_id=0", ValidateVersionError.NotCompatible)]
        [InlineData("device_id=4", ValidateVersionError.WrongDeviceId)]
        public async Task Container_not_made_for_the_device_is_refused(string header, ValidateVersionError error)
        {
            using var device = StartDevice();
            var port = Port();
            var info = await port.DeviceInfoAsync();
            var container = ContainerLoader.FromFile(ContainerFile(header, "03.28.01\n"));

            var refused = await Assert.ThrowsAsync<ValidateVersionException>(() => port.ValidateVersionAsync(info, container));
            Assert.Equal(error, refused.Error);
        }

        [Fact]
        public async Task Device_that_never_answers_times_out()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"00:11:22:33:44:55@{IPAddress.Loopback}:{((IPEndPoint)silent.LocalEndpoint).Port}");
            var container = ContainerLoader.FromFile(ContainerFile("device_id=3", "03.28.01\n"));

            var refused = await Assert.ThrowsAsync<ValidateVersionException>(() => Port().ValidateVersionAsync(Device.Create(DeviceType.FMB, Imei, "03.27.07"), container));
            Assert.Equal(ValidateVersionError.Timeout, refused.Error);
            silent.Stop();
        }

        [Fact]
        public async Task Device_that_never_enters_boot_mode_fails_the_flash_by_itself()
        {
            using var peer = new TcpPeer(chunk => Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(chunk) switch
            {
                ".tst_device_info\r\n" => "tst:fm_device_inf:03.27.07\r\n",
                ".tst_imei\r\n" => $"tst:imei:{Imei}\r\n",
                _ => string.Empty,
            }));
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"00:11:22:33:44:55@127.0.0.1:{peer.Port}");
            var file = ContainerFile("device_id=3", "03.28.01\n");
            var events = new FlashOperationEvents();
            var seen = new List<FlashOperationEventArgs>();
            events.Notification += (o, e) => seen.Add(e);

            var flash = Port().FlashAsync(file, ContainerLoader.FromFile(file), events);
            Assert.Same(flash, await Task.WhenAny(flash, Task.Delay(90000)));
            await Assert.ThrowsAsync<FlashOperationFailedException>(() => flash);
            Assert.Contains(seen, e => e is FlashOperationFailedEventArgs { State: FlashOperationState.EnterBootMode });
        }

        [Fact]
        public async Task Port_read_that_timed_out_leaves_later_data_to_the_next_read()
        {
            using var peer = new TcpPeer(chunk => chunk);
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"00:11:22:33:44:55@127.0.0.1:{peer.Port}");
            var port = Port();
            Assert.True(await port.OpenAsync(1000));

            Assert.Equal(string.Empty, await port.ReadStringAsync(200));
            Assert.True(await port.WriteStringAsync("ping"));
            Assert.Equal("ping", await port.ReadStringAsync(3000));
            await port.CloseAsync(CancellationToken.None);
        }

        [Fact]
        public void Device_version_is_the_leading_dotted_number_of_its_text()
        {
            Assert.Equal(new Version(3, 27, 7), Device.Create(DeviceType.FMB, Imei, "03.27.07.Rev.00").Version);
            Assert.Equal(new Version(), Device.Create(DeviceType.FMB, Imei, "Rev.00").Version);
        }

        [Fact]
        public void Port_factory_chooses_a_serial_port_for_COM_names_and_Bluetooth_otherwise()
        {
            Assert.Equal(PortType.COM, ((Port)PortFactory.Default.Create("COM3")).Type);
            Assert.Equal(PortType.BlueTooth, ((Port)Port()).Type);
        }
    }
}
