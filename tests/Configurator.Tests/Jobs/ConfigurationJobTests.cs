using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Factory;
using Xunit;

namespace Configurator.Tests.Jobs
{
    public class ConfigurationJobTests : DeviceSession
    {
        /// <summary>
        /// Reads straight from the shared default vault and throws if the id is absent.
        /// </summary>
        private static object Vault(int id) => PropertyVault.Default.GetCurrentValues().Value[id];

        [Fact]
        public async Task A_changed_parameter_is_stored_read_back_into_the_vault_saved_to_a_file_and_loaded_again()
        {
            await ConnectAsync();
            // Both ids are seeded. 10001 is then changed locally and 1000 only on the device, so
            // the read must bring back both.
            PropertyVault.Default.UpdateVault(new Dictionary<int, dynamic> { [10001] = 10, [1000] = 300 });
            await Session.ExecuteAsync("set 10001 25");
            await Session.ExecuteAsync("OnStoreConfigurationAsyncCommand");
            // Only the changed parameter reaches the device, and the seeded 1000 is not sent.
            Assert.Equal(new Dictionary<int, string> { [10001] = "25" }, Sim.State.Parameters);

            Sim.State.Parameters[1000] = "77";
            await Session.ExecuteAsync("OnReadConfigurationAsyncCommand");
            // After the read, values are typed (ushort 25 and 77) and no change is left pending.
            Assert.Equal(((ushort)25, (ushort)77, "localhost"), (Vault(10001), Vault(1000), Vault(2004)));
            Assert.Empty(PropertyVault.Default.ResolveChanges().Value);

            var file = Path.GetTempFileName();
            Assert.True((await Session.Executor.OnStoreConfigurationToFileAsyncCommand(file, None)).IsSuccess);
            Assert.Contains("10001;25", File.ReadAllLines(file));
            var keyword = PropertyVault.Default.DynamicProperties[20107];
            // The file store runs once without property 20107. The property goes back before the
            // assert, so a failure cannot leave the shared vault altered for later tests.
            PropertyVault.Default.DynamicProperties.Remove(20107);
            var withoutKeyword = await Session.Executor.OnStoreConfigurationToFileAsyncCommand(Path.GetTempFileName(), None);
            PropertyVault.Default.DynamicProperties[20107] = keyword;
            Assert.True(withoutKeyword.IsSuccess);
            await Session.ExecuteAsync("set 10001 30");
            // Loading the file puts 25 back over the local 30.
            await Session.ExecuteAsync("load " + file);
            Assert.Equal((ushort)25, Vault(10001));
            File.Delete(file);
        }

        [Fact]
        public async Task Manager_writes_parameter_values_and_stores_them_and_a_refused_parameter_fails()
        {
            var manager = ConnectionManager.CreateBlueTooth();
            Results.Ok(await manager.Connect(Sim.State.BluetoothAddress, None));
            Results.Ok(await manager.StoreConfiguration(new Dictionary<int, object> { [10001] = 42 }, None));
            Assert.Equal("42", Sim.State.Parameters.GetValueOrDefault(10001));
            // A parameter the device refuses makes the result count mismatch, and the write fails.
            Results.Fails(await manager.WriteProperties(new Dictionary<int, object> { [99999] = 1 }, None), "SETPARAM_RESULT does not match");
            // This manager is not the Session's device, so DisposeAsync would not close its link.
            manager.Link.Close();
        }

        [Fact]
        public async Task Reset_to_default_restores_the_defaults_and_reboot_restarts_the_device()
        {
            Sim.State.Parameters[10002] = "90";
            await ConnectAsync();
            Assert.True((await Session.Executor.OnResetToDefaultAsyncCommand(None)).IsSuccess);
            // Reset clears every parameter, including one set before connecting.
            Assert.Empty(Sim.State.Parameters);

            Assert.True((await Session.Executor.OnRebootAsyncCommand(None)).IsSuccess);
            // Right after a reboot the device does not answer. Waiting twice RestartMilliseconds
            // (600 ms with the 300 set in DeviceSession) lets it come back.
            Assert.True((await Session.Executor.OnGetDeviceInfo(None)).IsFailure);
            await Task.Delay(Sim.RestartMilliseconds * 2);
            Assert.True((await Session.Executor.OnConnectAsyncCommand(None)).IsSuccess);
            Assert.True((await Session.Executor.OnGetDeviceInfo(None)).IsSuccess);
        }
    }
}
