/*
 * Checks that the status, counter-reset, sensor and digital-output jobs decode what the simulator
 * reports, comparing against Sim.State. Fields turns a status answer into a dictionary keyed by
 * field number. Most tests go through Session.Executor. One test opens its own Bluetooth
 * ConnectionManager to send the firmware-operation and sensor-configuration commands directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.AdvancedCommand;
using Xunit;
using static Configurator.Tests.Jobs.Results;

namespace Configurator.Tests.Jobs
{
    public class DeviceStatusTests : DeviceSession
    {
        /// <summary>
        /// ToDictionary throws if an answer repeats a field number.
        /// </summary>
        private static Dictionary<int, string> Fields(Jalterex.Functional.Result<List<SerialPortWrapper.ResponseValue>> status) =>
            status.Value.ToDictionary(x => x.Key, x => x.Value);

        [Fact]
        public async Task Status_reads_decode_the_device_readings()
        {
            await ConnectAsync();
            var s = Sim.State;

            var status = Fields(await Session.Executor.OnGetInternalStatus(None));
            // Fields 1, 2, 7, 9 and 13 hold GSM level, operator, sent bytes, sent SMS and firmware
            // version.
            Assert.Equal(new[] { s.GsmLevel.ToString(), s.Operator, s.SentBytes.ToString(), s.SentSms.ToString(), s.FirmwareVersion }, new[] { 1, 2, 7, 9, 13 }.Select(x => status[x]));
            // These checks compare Values in order, so they rely on the dictionary keeping the
            // order in which the fields were added.
            Assert.Equal(new[] { "5", "0", "3300" }, Fields(await Session.Executor.OnGetIoStatus(None)).Values);
            Assert.Equal(new[] { "1", "63", "2150", s.Vin }, Fields(await Session.Executor.OnGetObdStatus(None)).Values);
            Assert.Equal(new[] { "1", "12", "63", "57", "2150", "123456000", s.LvcanFirmware }, Fields(await Session.Executor.OnGetLvcanStatus(None)).Values);
        }

        [Fact]
        public async Task Counter_resets_and_sd_format_show_in_the_status()
        {
            await ConnectAsync();

            Ok(await Session.Executor.OnResetSentData(None));
            Ok(await Session.Executor.OnResetReceivedData(None));
            Ok(await Session.Executor.OnResetSentSms(None));
            Ok(await Session.Executor.OnResetReceivedSms(None));
            Ok(await Session.Executor.OnFormatMicroSd(None));

            var status = Fields(await Session.Executor.OnGetInternalStatus(None));
            // After the four resets, fields 7, 8, 9, 10 and 12 all read "0". The format must leave
            // no file under /sd/.
            Assert.All(new[] { 7, 8, 9, 10, 12 }, x => Assert.Equal("0", status[x]));
            Assert.DoesNotContain(Sim.State.Files.Keys, x => x.StartsWith("/sd/"));
        }

        [Fact]
        public async Task Sensor_id_lists_come_from_the_device()
        {
            await ConnectAsync();

            foreach (var type in new[] { SensorType.Lls, SensorType.Dallas })
                Assert.Equal(Sim.State.SensorIds[(int)type], (await Session.Executor.GetSenorsIds(type, None)).Value);
        }

        [Fact]
        public async Task Firmware_operation_and_sensor_configuration_come_from_the_device()
        {
            // A separate manager connected straight to the simulator's address, apart from
            // Session. It is closed through cm.Link.Close at the end.
            var cm = UI.Core.Communication.ConnectionManagers.ConnectionManager.CreateBlueTooth();
            Ok(await cm.Connect(Sim.State.BluetoothAddress, None));
            var operation = Fields(await cm.ReadFirmwareOperationUpAsync(CommandId.ReadFirmwareOperation, None));
            // The answer holds exactly fields 13 and 11, in that order. Field 11 must parse to a
            // number from 0 to 600.
            Assert.Equal(new[] { 13, 11 }, operation.Keys);
            Assert.Equal(Sim.State.FirmwareVersion, operation[13]);
            Assert.InRange(int.Parse(operation[11]), 0, 600);

            Assert.Equal(Sim.State.SensorIds[(int)SensorType.Lls], (await cm.RequestFuelSensorIdListAsync(SensorType.Lls, None)).Value);
            Assert.Equal(new byte[] { 1, 5, 0x01, 0x2C }, (await cm.RequestSensorConfigurationAsync(CommandId.RequestSensorConfiguration, new byte[] { 1 }, None)).Value.PayloadBytes);
            // The first payload byte picks the sensor and the rest is stored. Here sensor 2 keeps
            // { 1, 7, 0x00, 0x64 }, as the next two checks show.
            Ok(await cm.SetConfigurationAsync(CommandId.SetSensorConfiguration, new byte[] { 2, 1, 7, 0x00, 0x64 }, None));
            Assert.Equal(new byte[] { 1, 7, 0x00, 0x64 }, Sim.State.SensorConfigurations[2]);
            Assert.Equal(new byte[] { 1, 7, 0x00, 0x64 }, (await cm.RequestSensorConfigurationAsync(CommandId.RequestSensorConfiguration, new byte[] { 2 }, None)).Value.PayloadBytes);
            // Sensor 9 does not exist, so reading or writing it must fail.
            Fails(await cm.RequestSensorConfigurationAsync(CommandId.RequestSensorConfiguration, new byte[] { 9 }, None), "no sensor 9");
            Fails(await cm.SetConfigurationAsync(CommandId.SetSensorConfiguration, new byte[] { 9, 1 }, None), "no sensor 9");
            // Last: this writer leaves the echo unread, and a read command sent before it arrives would get that echo.
            Ok(await cm.SetSensorConfigurationAsync(CommandId.SetSensorConfiguration, new byte[] { 1, 0, 3, 0x01, 0xF4 }, None));
            // Polls the simulator for up to 5 seconds, because the call can return before the new
            // configuration is stored.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Sim.State.SensorConfigurations[1].SequenceEqual(new byte[] { 0, 3, 0x01, 0xF4 }), 5000));
            cm.Link.Close();
        }

        [Fact]
        public async Task Digital_outputs_switch_and_an_absent_one_is_refused()
        {
            await ConnectAsync();

            // With output 2 on, IO status field 21 reads "2". Turning it off clears DoutMask to 0.
            Ok(await Session.Executor.ToggleOnDout(2, None));
            Assert.Equal("2", Fields(await Session.Executor.OnGetIoStatus(None))[21]);
            Ok(await Session.Executor.ToggleOffDout(2, None));
            Assert.Equal(0, Sim.State.DoutMask);
            // Output 7 is refused with "no digital output 7".
            Fails(await Session.Executor.ToggleOnDout(7, None), "no digital output 7");
        }
    }
}
