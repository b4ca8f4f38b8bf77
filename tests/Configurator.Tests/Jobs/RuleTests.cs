/*
 * Tests these pieces directly, with no simulator or session. Answer wraps ASCII text into a
 * Response as a device answer would arrive. Each test feeds such answers, or hand-built byte
 * arrays, to the parsers and builders and checks what they return.
 */
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Responses;
using UI.Core.Config;
using UI.Core.Factory;
using UI.Core.Helpers;
using Xunit;

namespace Configurator.Tests.Jobs
{
    // The rules the jobs rest on: the vault's dependencies and change tracking, the answers' parsing, timeouts.
    public class RuleTests
    {
        private static Response Answer(string text) => new Response(Encoding.ASCII.GetBytes(text));

        [Fact]
        public async Task Vault_limits_dependent_parameters_and_tracks_changes_after_a_read()
        {
            var vault = new PropertyVault();
            // 901 names 902 as its maximum and 902 names 901 as its minimum, so neither may cross
            // the other's current value.
            var min = vault.GenerateProperty(new UiControl { ParameterId = 901, ParameterType = "uint16", Max = 300, Default = "10", MaxId = 902 });
            var max = vault.GenerateProperty(new UiControl { ParameterId = 902, ParameterType = "uint16", Max = 300, Default = "100", MinId = 901 });
            // Max starts at 100, so 150 is refused and 50 accepted. Then 40 is refused for being
            // below min's 50, 40000 for exceeding Max 300, and 60 is accepted. That leaves two
            // pending changes.
            Assert.False(min.UpdateValue("150"));
            Assert.True(min.UpdateValue("50"));
            Assert.False(max.UpdateValue("40"));
            Assert.True(max.UpdateValue("40000") == false && max.UpdateValue("60"));
            Assert.Equal(2, vault.ResolveChanges().Value.Count);

            // Values read from the device become the new baseline, so no changes remain
            // afterwards. Id 903 has no property and is ignored.
            await vault.UpdatePropertyVaultWithNewValues(new[] { new ResponseValue(901, "20"), new ResponseValue(902, "200"), new ResponseValue(903, "x") });
            Assert.Empty(vault.ResolveChanges().Value);
            // Max now holds 200, so 199 passes. The change comes back typed as ushort for a uint16
            // parameter.
            Assert.True(min.UpdateValue("199"));
            Assert.Equal((ushort)199, vault.ResolveChanges().Value.Single(x => x.Key == 901).Value);

            // 904 and 905 refer to 906 before it exists, so the limit is looked up when a value is
            // updated. With 906 at 20, 904 must be at least 20, and 905, bounded by 906 on both
            // sides, accepts only 20.
            var low = vault.GenerateProperty(new UiControl { ParameterId = 904, ParameterType = "uint16", Max = 300, MinId = 906 });
            var only = vault.GenerateProperty(new UiControl { ParameterId = 905, ParameterType = "uint16", Max = 300, MinId = 906, MaxId = 906 });
            vault.GenerateProperty(new UiControl { ParameterId = 906, ParameterType = "uint16", Max = 300, Default = "20" });
            Assert.Equal((false, true, false, true), (low.UpdateValue("19"), low.UpdateValue("21"), only.UpdateValue("21"), only.UpdateValue("20")));
        }

        [Fact]
        public void Configuration_answers_and_parameter_commands_are_parsed_and_built()
        {
            // Text before <CFG> is skipped. Only the first ':' of an entry splits id from value,
            // and the entry without a colon and the trailing unprintable bytes give nothing.
            var text = ReadConfigurationResponse.GetResponseValues(Answer("log\r\n<CFG>:102:1;2004:host:80;x;\x17\x1c\x14\0\r"));
            Assert.Equal(new[] { "102=1", "2004=host:80" }, text.Select(x => $"{x.Key}={x.Value}"));
            // The end marker yields null, not an empty list.
            Assert.Null(ReadConfigurationResponse.GetResponseValues(Answer("<DEFAULT_CFG_END>\r")));

            byte[] page = { 0x12, 0, 0, 0, 0, 0, 0, 1, 0x01, 0x81, 0, 12, 10, 1, 0x27, 0x11, 2, (byte)'2', (byte)'5', 0x27, 0x12, 5, (byte)'9', 0xAB, 0xCD };
            // The same page yields 10001=25 when the call is given 10, and nothing when given 11.
            Assert.Equal(new[] { "10001=25" }, AmdPageResponse.GetResponseValues(-1, 10, page, 0).Select(x => $"{x.Key}={x.Value}"));
            Assert.Empty(AmdPageResponse.GetResponseValues(-1, 11, page, 0));
            // In this input RemoveBrec returns all but the final byte.
            Assert.Equal(new byte[] { 2, 1, 10, 0, 0, 1, 2 }, Amd.RemoveBrec(new byte[] { 2, 1, 10, 0, 0, 1, 2, 99 }));

            // Forty parameters are spread over several commands. Their counts add up to 40, and
            // each command stays within the prefix plus 256 bytes.
            var commands = SetParametersCommand.Create(Enumerable.Range(10000, 40).Select(x => new SetParameter(x, 1.5))).ToList();
            Assert.Equal(40, commands.Sum(x => x.ParameterCount));
            Assert.All(commands, x => Assert.InRange(x.Bytes.Length, 1, ":cfg_setparam:\r".Length + 256));
            Assert.StartsWith(":cfg_setparam:10000:1.5;10001:1.5;", Encoding.ASCII.GetString(commands[0].Bytes));
            Assert.Equal("3", SetParametersResponse.GetResponseValues(Answer("<SETPARAM_RESULT>:3\r")).Value[0].Value);
            // Text without the expected tag fails as "Invalid answer".
            Assert.Equal("Invalid answer", SetParametersResponse.GetResponseValues(Answer("garbage\r")).Error);
        }

        [Fact]
        public void Keyword_unlock_sim_and_info_answers_are_parsed_and_their_errors_fail()
        {
            // A log line before the tag is skipped. "1,0" means the keyword is set and the device
            // is not unlocked.
            var keyword = KeywordInfo.Parse(Answer("log line\r\n<KEYWORD>:1,0\r")).Value;
            Assert.Equal((true, false), (keyword.KeywordSet, keyword.Unlocked));
            // The device's error text follows "Device refused: ". An answer with one field is
            // invalid.
            Assert.Equal("Device refused: wrong keyword", KeywordInfo.Parse(Answer("<KEYWORD_ERROR>:wrong keyword\r")).Error);
            Assert.Equal("Invalid keyword answer", KeywordInfo.Parse(Answer("<KEYWORD>:1\r")).Error);
            // The result covers the four bytes at indices 4 to 7, in uppercase with no separators.
            Assert.Equal("0A0D00FF", new byte[] { 60, 85, 67, 62, 0x0A, 0x0D, 0, 0xFF, 13 }.ToHex(string.Empty, string.Empty, 4, 7));

            // "1,2" gives status 1 with 2 retries left. A non-numeric answer fails.
            var sim = SimOperationResponse.GetResponseValues(Answer("<PIN_OP>:1,2\r")).Value;
            Assert.Equal((1, 2), (sim.Status, sim.RetriesLeft));
            Assert.Equal("Invalid SIM operation answer", SimOperationResponse.GetResponseValues(Answer("<PIN_OP>:ERROR\r")).Error);

            // The IMEI is the first comma-separated field and the firmware version the fourth. An
            // answer with too few fields gives no value.
            var info = DeviceInfo.Parse(Answer("<CFG_INFO>:352093081234567,FMB,1.0,03.27.07\r"), "port").Value;
            Assert.Equal(("352093081234567", "03.27.07"), (info.Imei, info.FirmwareVersion));
            Assert.False(DeviceInfo.Parse(Answer("<CFG_INFO>:1,2\r"), "port").HasValue);
        }

        [Fact]
        public async Task A_read_that_does_not_complete_in_time_gives_no_answer_and_is_cancelled()
        {
            var token = CancellationToken.None;
            // The operation never finishes on its own. After 100 ms the wrapper must return no
            // answer and cancel the token it passed to the operation.
            var answer = await ResultTimeoutExtension.ExecuteWithTimeout(t => { token = t; return Task.Delay(-1, t).ContinueWith(_ => default(Maybe<Response>)); }, 100, "late", CancellationToken.None);
            Assert.False(answer.HasValue);
            Assert.True(token.IsCancellationRequested);
            // On a Result task, the extension form fails with the given message when time runs
            // out.
            Assert.Equal("late", (await Task.Delay(-1).ContinueWith(_ => Result.Ok()).ExecuteWithTimeout(100, "late", CancellationToken.None)).Error);
        }
    }
}
