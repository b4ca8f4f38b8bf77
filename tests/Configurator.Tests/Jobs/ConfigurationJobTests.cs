using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UI.Core.Factory;
using Xunit;

namespace Configurator.Tests.Jobs
{
    public class ConfigurationJobTests : DeviceSession
    {
        private static object Vault(int id) => PropertyVault.Default.GetCurrentValues().Value[id];

        [Fact]
        public async Task A_changed_parameter_is_stored_read_back_into_the_vault_saved_to_a_file_and_loaded_again()
        {
            await ConnectAsync();
            PropertyVault.Default.UpdateVault(new Dictionary<int, dynamic> { [10001] = 10, [1000] = 300 });
            await Session.ExecuteAsync("set 10001 25");
            await Session.ExecuteAsync("OnStoreConfigurationAsyncCommand");
            Assert.Equal(new Dictionary<int, string> { [10001] = "25" }, Sim.State.Parameters);

            Sim.State.Parameters[1000] = "77";
            await Session.ExecuteAsync("OnReadConfigurationAsyncCommand");
            Assert.Equal(((ushort)25, (ushort)77, "localhost"), (Vault(10001), Vault(1000), Vault(2004)));
            Assert.Empty(PropertyVault.Default.ResolveChanges().Value);

            var file = Path.GetTempFileName();
            Assert.True((await Session.Executor.OnStoreConfigurationToFileAsyncCommand(file, None)).IsSuccess);
            Assert.Contains("10001;25", File.ReadAllLines(file));
            await Session.ExecuteAsync("set 10001 30");
            await Session.ExecuteAsync("load " + file);
            Assert.Equal((ushort)25, Vault(10001));
            File.Delete(file);
        }

        [Fact]
        public async Task Reset_to_default_restores_the_defaults_and_reboot_restarts_the_device()
        {
            Sim.State.Parameters[10002] = "90";
            await ConnectAsync();
            Assert.True((await Session.Executor.OnResetToDefaultAsyncCommand(None)).IsSuccess);
            Assert.Empty(Sim.State.Parameters);

            Assert.True((await Session.Executor.OnRebootAsyncCommand(None)).IsSuccess);
            Assert.True((await Session.Executor.OnGetDeviceInfo(None)).IsFailure);
            await Task.Delay(Sim.RestartMilliseconds * 2);
            Assert.True((await Session.Executor.OnConnectAsyncCommand(None)).IsSuccess);
            Assert.True((await Session.Executor.OnGetDeviceInfo(None)).IsSuccess);
        }
    }
}
