/*
 * Tests the keyword, unlock-code and SIM PIN jobs against the simulator. Each test checks both the
 * executor's answers and the keyword held in Sim.State and Session.Device.
 */
using System.Threading.Tasks;
using log4net;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Conventions;
using Xunit;

namespace Configurator.Tests.Jobs
{
    public class SecurityJobTests : DeviceSession
    {
        [Fact]
        public async Task Keyword_is_set_entered_changed_and_removed()
        {
            await ConnectAsync();
            var e = Session.Executor;
            // Two different entries give this error text.
            Assert.Equal("Keyword and keyword repeat does not match", (await e.SetKeyword("abc", "abd", None)).Error);
            Assert.True((await e.SetKeyword("abc", "abc", None)).Value.Unlocked);
            // A keyword that was set is held both by the simulator and by Session.Device.
            Assert.Equal(("abc", "abc"), (Sim.State.Keyword, Session.Device.Keyword));

            // Locks the device again without reconnecting, so entering the keyword can be tested.
            Sim.State.Unlocked = false;
            Assert.False((await e.GetKeywordStatus(None)).Value.Unlocked);
            Assert.False((await e.EnterKeyword("abd", None)).Value.Unlocked);
            Assert.True((await e.EnterKeyword("abc", None)).Value.Unlocked);
            // A change with the wrong old keyword is refused with the device's error text.
            Assert.Equal("Device refused: wrong keyword", (await e.ChangeKeyword("abd", "xyz", None)).Error);
            Assert.True((await e.ChangeKeyword("abc", "xyz", None)).IsSuccess);
            Assert.Equal(("xyz", "xyz"), (Sim.State.Keyword, Session.Device.Keyword));

            var logs = LogManager.GetLogger(typeof(ConnectionManager)).Logger.Repository;
            // The threshold is recorded before the call so the check below can show that this
            // overload leaves the log4net repository's threshold as it found it.
            var threshold = logs.Threshold;
            Assert.True((await e.GetKeywordStatus(null, true, None)).Value.KeywordSet);
            Assert.Equal(threshold, logs.Threshold);
            // Removing the keyword clears it on both sides to null.
            Assert.False((await e.RemoveKeyword(None)).Value.KeywordSet);
            Assert.Equal((null, null), (Sim.State.Keyword, Session.Device.Keyword));
        }

        [Fact]
        public async Task A_locked_device_gives_its_unlock_code_and_only_that_code_unlocks_it()
        {
            // Set before connecting, so the device starts out locked.
            Sim.State.Keyword = "abc";
            await ConnectAsync();
            var e = Session.Executor;
            var code = (await e.OnGetUnlockCode(null, None)).Value;
            Assert.Matches("^[0-9A-F]{8}$", code);

            // A wrong code leaves the device locked. The code the device gave out unlocks it.
            Assert.False((await e.UnlockDevice("00000000", None)).Value.Unlocked);
            Assert.True(Sim.State.Locked);
            Assert.True((await e.UnlockDevice(code, None)).Value.Unlocked);
            Assert.False(Sim.State.Locked);
        }

        [Fact]
        public async Task Sim_pin_operations_succeed_with_the_right_pin_and_a_wrong_one_lowers_the_retries()
        {
            await ConnectAsync();
            // Rows run in order against a SIM whose PIN starts as 1234. A wrong PIN drops retries
            // to 2, and the right one restores 3. Changing to "12" gives status 2, and changing to
            // 5678 succeeds. Three wrong EnablePin tries drop retries to 0, after which even 5678
            // gets status 3 with 10 retries. The PUK then sets PIN 4321 with 3 retries.
            var steps = new (SimPinOperationCode Code, string Pin, string NewPin, int Status, int Retries)[]
            {
                (SimPinOperationCode.EnterPin, "0000", "", 1, 2), (SimPinOperationCode.EnterPin, "1234", "", 0, 3),
                (SimPinOperationCode.ChangePin, "1234", "12", 2, 3), (SimPinOperationCode.ChangePin, "1234", "5678", 0, 3),
                (SimPinOperationCode.DisablePin, "5678", "", 0, 3), (SimPinOperationCode.EnablePin, "1111", "", 1, 2),
                (SimPinOperationCode.EnablePin, "2222", "", 1, 1), (SimPinOperationCode.EnablePin, "3333", "", 1, 0),
                (SimPinOperationCode.EnablePin, "5678", "", 3, 10), (SimPinOperationCode.EnterPuk, "12345678", "4321", 0, 3),
            };
            foreach (var step in steps)
            {
                var info = (await Session.Executor.OnSimPinOperationAsyncCommand(step.Code, step.Pin, step.NewPin, None)).Value;
                // Code is part of both tuples so a failed assertion shows which step it was.
                Assert.Equal((step.Code, step.Status, step.Retries), (step.Code, info.Status, info.RetriesLeft));
            }

            // The PIN stays disabled because no EnablePin step succeeded after DisablePin.
            Assert.Equal(("4321", false), (Sim.State.SimPin, Sim.State.SimPinEnabled));
        }
    }
}
