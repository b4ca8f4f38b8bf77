using System;
using System.Threading.Tasks;
using Configurator.Tests.Support;
using SerialPortWrapper;
using Xunit;

namespace Configurator.Tests.Jobs
{
    public class ConnectionJobTests : DeviceSession
    {
        /// <summary>
        /// Serial goes through a PtyBridge onto Sim.Port, and Bluetooth uses the address.
        /// </summary>
        [Theory]
        [InlineData("bluetooth")]
        [InlineData("serial")]
        public async Task Connects_reads_the_device_info_and_disconnects(string kind)
        {
            await ConnectAsync(kind);
            // The version is changed after connecting, so the info read must query the device
            // rather than reuse what the connect saw.
            Sim.State.FirmwareVersion = "03.28.01";

            var info = (await Session.Executor.OnGetDeviceInfo(None)).Value;
            Assert.Equal((Sim.State.Imei, "FMB", "03.28.01"), (info.Imei, info.FmType, info.FirmwareVersion));
            Assert.True((await Session.Executor.OnDisconnectAsyncCommand(None)).IsSuccess);
            Assert.False(Session.Device.Connected);
            // After disconnect, jobs fail with this message instead of reopening the link.
            Assert.Equal("Device not connected", (await Session.Executor.OnGetDeviceInfo(None)).Error);
        }

        [Fact]
        public async Task A_failed_open_leaves_the_link_free_for_the_right_device()
        {
            // This address is not Sim's, so the open fails. The second attempt shows the failed
            // one left the link free.
            await Session.ExecuteAsync("bluetooth 00:11:22:33:44:66");
            Assert.False(Session.Device.Initialized);

            await Session.ExecuteAsync($"bluetooth {Sim.State.BluetoothAddress}");
            Assert.True(Session.Device.Initialized, Output.ToString());
        }

        [Fact]
        public async Task A_job_reconnects_by_itself_after_the_device_restarted()
        {
            await Session.ExecuteAsync($"bluetooth {Sim.State.BluetoothAddress}");
            Assert.True((await Session.Executor.OnGetInternalStatus(None)).IsSuccess);
            Assert.True((await Session.Executor.OnRebootAsyncCommand(None)).IsSuccess);
            // The wait exceeds RestartMilliseconds, and the next job has to reconnect on its own.
            await Task.Delay(1000);

            var status = await Session.Executor.OnGetInternalStatus(None);
            Assert.True(status.IsSuccess, status.IsFailure ? status.Error : null);
        }

        [Fact]
        public async Task Wrong_ports_and_a_silent_device_give_the_jobs_errors()
        {
            await Session.ExecuteAsync("bluetooth 00:11");
            await Session.ExecuteAsync("serial");
            await Session.ExecuteAsync("serial /dev/no-such-port");
            // BLUETOOTH_STANDIN is pointed at a peer that never answers, so the info read ends in
            // "Failed to get info".
            using (var silent = new TcpPeer(_ => Array.Empty<byte>()))
            {
                Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"{Sim.State.BluetoothAddress}@127.0.0.1:{silent.Port}");
                Assert.Equal("Failed to get info", (await Session.Executor.OnGetDeviceInfoFromPort(Sim.State.BluetoothAddress, ConnectionType.Bluetooth, None)).Error);
            }

            // There is one ERROR line per command, in order: a short address, no port, then an
            // unknown port whose text is not checked.
            var lines = Output.ToString().Split(Environment.NewLine);
            Assert.Equal("ERROR Invalid bluetooth address", lines[0]);
            Assert.Equal("ERROR No serial port given", lines[1]);
            Assert.StartsWith("ERROR", lines[2]);
            Assert.False(Session.Device.Initialized);
            Assert.Equal("Device not connected", (await Session.Executor.OnReadConfigurationAsyncCommand(None)).Error);
        }
    }
}
