using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Configurator.Tests.Jobs.Results;

namespace Configurator.Tests.Jobs
{
    /// <summary>
    /// Each test connects over Bluetooth and checks the job answers against Sim.State.
    /// </summary>
    public class BluetoothTests : DeviceSession
    {
        [Fact]
        public async Task Scan_makes_the_device_discoverable_and_lists_what_it_sees()
        {
            await ConnectAsync();
            var jobs = Session.Executor;

            Assert.Equal("DISCOVERABLE", (await jobs.EnableDiscoverable(None)).Value.Status);
            // Discoverable mode does not start a scan, so the scan state stays IDLE until
            // StartScan.
            Assert.Equal("IDLE", (await jobs.GetScanState(None)).Value.Status);
            Assert.Equal("SCANNING", (await jobs.StartScan(None)).Value.Status);
            Assert.Equal("SCANNING", (await jobs.GetScanState(None)).Value.Status);
            Assert.Equal("IDLE", (await jobs.StopScan(None)).Value.Status);
            // Entries read "address,name" in the order of Sim.State.Nearby, and they are still
            // there after StopScan.
            Assert.Equal(Sim.State.Nearby.Select(x => $"{x.Address},{x.Name}"), (await jobs.GetDiscoveredList(None)).Value.Devices);
            Assert.True(Sim.State.Discoverable);
        }

        [Fact]
        public async Task Pairing_needs_the_right_pin_and_paired_devices_can_be_cleared()
        {
            await ConnectAsync();
            var jobs = Session.Executor;
            const string dongle = "AA:BB:CC:33:44:55";
            // Only a discovered address can be paired, so the scan runs first. An unseen address
            // gives "not discovered".
            await jobs.StartScan(None);

            Assert.Equal("PIN_REQUIRED", (await jobs.StartPairing(dongle, None)).Value.Status);
            Assert.Equal("PIN_REQUIRED", (await jobs.GetPairingStatus(None)).Value.Status);
            // A wrong PIN fails the job and leaves the status FAILED, so the right PIN needs a
            // fresh StartPairing.
            Fails(await jobs.EnterPin("9999", None), "wrong PIN");
            Assert.Equal("FAILED", (await jobs.GetPairingStatus(None)).Value.Status);
            Fails(await jobs.StartPairing("AA:BB:CC:99:99:99", None), "not discovered");

            await jobs.StartPairing(dongle, None);
            Assert.Equal(new[] { dongle + ",OBD dongle" }, (await jobs.EnterPin("1234", None)).Value.Devices);
            Assert.Equal(new[] { dongle + ",OBD dongle" }, (await jobs.GetPairedList(None)).Value.Devices);
            Assert.Empty((await jobs.ClearPairedByAddress(dongle, None)).Value.Devices);
            // Clearing an address a second time fails.
            Fails(await jobs.ClearPairedByAddress(dongle, None), "not paired");

            await jobs.StartPairing(dongle, None);
            await jobs.EnterPin("1234", None);
            Assert.Empty((await jobs.ClearAllPairedList(None)).Value.Devices);
            Assert.Empty(Sim.State.Paired);
        }

        [Fact]
        public async Task Ble_discovery_lists_devices_and_reads_their_services()
        {
            await ConnectAsync();
            var eye = Sim.State.BleDevices[0];

            // BLE entries read "address,rssi,name".
            Assert.Equal(new[] { "C1:02:03:04:05:06,-61,EYE sensor", "D4:36:39:00:10:20,-77,Beacon" }, (await Session.Executor.DiscoverBleDevices(None)).Value.Select(x => x.Value));
            Assert.Equal(new[] { "1 180F:00", "2 2A19:12", "4 181A:00", "5 2A6E:02" }, (await Session.Executor.GetBleServices(eye.Address, None)).Value.Select(x => $"{x.Key} {x.Value}"));
            // The error names the address as dash-separated hex bytes.
            Fails(await Session.Executor.GetBleServices(new byte[] { 1, 2, 3, 4, 5, 6 }, None), "unknown BLE device 01-02-03-04-05-06");
        }
    }
}
