/*
 * Runs the executor's firmware update against the simulator, using containers written as temporary
 * text files. One test follows a successful update through the stage events published on
 * Messenger.Instance, then checks the firmware version reported afterwards. The other feeds
 * containers that must be refused and checks that each gives its own result state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.EventMessenger;
using Xunit;

namespace Configurator.Tests.Jobs
{
    public class FirmwareUpdateTests : DeviceSession
    {
        /// <summary>
        /// Writes the content to a uniquely named temporary file and pairs it with the IMEI the
        /// update is meant for.
        /// </summary>
        private static FirmwareConfiguration Container(string imei, string content)
        {
            var path = Path.Combine(Path.GetTempPath(), $"fw-{Guid.NewGuid():N}.bin");
            File.WriteAllText(path, content);
            return new FirmwareConfiguration { FilePath = path, IMEI = imei };
        }

        [Fact]
        public async Task UpdateFirmware_flashes_the_container_reports_each_stage_and_reconnects()
        {
            await ConnectAsync();
            var stages = new List<FirmwareUpdateState>();
            // Messenger.Instance is shared. The subscription is keyed by this test type and
            // removed with the same key right after the update.
            Messenger.Instance.Subscribe<FirmwareUpdatedEventArgs>(GetType(), e => stages.Add(e.State));

            // The container has key=value header lines, a blank line, the version line, then 3000
            // bytes of body. Its devices list names the simulator's IMEI, and "03.28.01" is what
            // the device must report afterwards.
            var result = await Session.Executor.UpdateFirmware(
                Container(Sim.State.Imei, $"version=2.0\ndevice_id=3\ndevices={Sim.State.Imei}\n\n03.28.01\n{new string('x', 3000)}"),
                None);
            Messenger.Instance.UnSubscribe<FirmwareUpdatedEventArgs>(GetType());

            Assert.Equal(FirmwareUpdateResult.Ok().State, result.State);
            // Distinct drops repeated reports of a stage and keeps first-seen order, so only the
            // sequence of stages is checked.
            Assert.Equal(
                new[] { FirmwareUpdateState.Initializing, FirmwareUpdateState.UartMode, FirmwareUpdateState.TransmittionStart, FirmwareUpdateState.Transmiting, FirmwareUpdateState.TransmittionEnd, FirmwareUpdateState.Rebooting, FirmwareUpdateState.Reconnected },
                stages.Distinct());
            Assert.Equal("03.28.01", (await Session.Executor.OnGetDeviceInfo(None)).Value.FirmwareVersion);
        }

        [Fact]
        public async Task UpdateFirmware_maps_each_refusal_to_its_own_result()
        {
            string imei = Sim.State.Imei;
            await ConnectAsync();
            // The refusals in order: wrong target IMEI; device not in the devices list; current
            // firmware not in firmwares; header version 1.0; device_id 9; and a file that is no
            // container at all.
            var cases = new (FirmwareConfiguration Configuration, FirmwareUpdateResult Expected)[]
            {
                (Container("352093089999999", "version=2.0\ndevice_id=3\n\n03.28.01\n"), FirmwareUpdateResult.InvalidImei()),
                (Container(imei, "version=2.0\ndevice_id=3\ndevices=352093089999999\n\n03.28.01\n"), FirmwareUpdateResult.InvalidImei()),
                (Container(imei, "version=2.0\ndevice_id=3\nfirmwares=03.20.00\n\n03.28.01\n"), FirmwareUpdateResult.FwNotMatch()),
                (Container(imei, "version=1.0\n\n03.28.01\n"), FirmwareUpdateResult.FwUpdateMustBeExtended()),
                (Container(imei, "version=2.0\ndevice_id=9\n\n03.28.01\n"), FirmwareUpdateResult.NotAcceptedDeviceId()),
                (Container(imei, "not a container"), FirmwareUpdateResult.InvalidFw()),
            };

            var results = new List<string>();
            foreach (var (configuration, _) in cases)
                results.Add((await Session.Executor.UpdateFirmware(configuration, None)).State);

            // Results are compared by State only.
            Assert.Equal(cases.Select(x => x.Expected.State), results);
        }
    }
}
