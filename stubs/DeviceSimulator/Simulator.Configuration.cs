// Stand-in for the device (a vehicle tracker): its configuration, a table of parameters (DeviceState.Parameters over
// DeviceState.Defaults). Parameter group g holds the ids g*1000 .. g*1000+999, read in pages of PageSize parameters:
// ":cfg_rdprop:<group ids>:<flags>" answers <N> <group id> x N <0> <0> <page count> x N for the groups that hold
// parameters; the advanced command 0x0181 with payload [group, page] answers [group, page] then records
// [id 2 BE][length 1][value ASCII]. ":cfg_getcfg" answers "<CFG>:<id>:<value>;...;" and 23 28 20 0 13.
// ":cfg_setparam:<id>:<value>;..." keeps the known ids (none while locked by a keyword) until ":cfg_store" (answer
// "<CFG_STORE>:1", "<CFG_STORE>:0" while locked) or ":cfg_wrset" (no answer) stores them; ":cfg_default" returns
// every parameter to its default ("<DEFAULT_CFG_END>").
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private const int PageSize = 4;

        private void AddConfigurationHandlers()
        {
            _textHandlers[":cfg_rdprop:"] = (c, line) =>
            {
                var groups = (line.Split(':').ElementAtOrDefault(2) ?? string.Empty).Split(',').Select(x => int.TryParse(x, out var g) ? g : -1).Distinct()
                    .Where(g => g is >= 0 and < 256 && Page(g, 0).Any()).ToList();
                return groups.Select(g => (byte)g).Prepend((byte)groups.Count).Concat(new byte[2])
                    .Concat(groups.Select(g => (byte)((Group(g).Count() + PageSize - 1) / PageSize))).ToArray();
            };
            _advancedHandlers[0x0181] = (c, r) => r.Payload.Length == 2 && Page(r.Payload[0], r.Payload[1]).Any()
                ? new[] { Echo(r, r.Payload.Concat(Page(r.Payload[0], r.Payload[1]).SelectMany(x => Be(x.Key, 2).Append((byte)x.Value.Length).Concat(Ascii(x.Value))))) }
                : new[] { Error(r, "no such configuration page") };
            _textHandlers[":cfg_getcfg"] = (c, line) =>
                Ascii("<CFG>:" + string.Concat(Values().Select(x => $"{x.Key}:{x.Value};"))).Concat(new byte[] { 23, 28, 20, 0, 13 }).ToArray();
            _textHandlers[":cfg_setparam:"] = (c, line) =>
            {
                var accepted = line.Substring(":cfg_setparam:".Length).Split(';').Select(x => x.Split(':', 2))
                    .Where(x => !State.Locked && x.Length == 2 && int.TryParse(x[0], out var id) && State.Defaults.ContainsKey(id) && x[1].Length < 256).ToList();
                accepted.ForEach(x => State.Pending[int.Parse(x[0])] = x[1]);
                return Ascii($"<SETPARAM_RESULT>:{accepted.Count}\r");
            };
            _textHandlers[":cfg_store"] = (c, line) => Ascii($"<CFG_STORE>:{(Store() ? 1 : 0)}\r");
            _textHandlers[":cfg_wrset"] = (c, line) =>
            {
                Store();
                return null;
            };
            _textHandlers[":cfg_default"] = (c, line) =>
            {
                State.Parameters.Clear();
                State.Pending.Clear();
                return Ascii("<DEFAULT_CFG_END>\r");
            };
        }

        private IEnumerable<KeyValuePair<int, string>> Values() =>
            State.Defaults.Keys.OrderBy(x => x).Select(x => KeyValuePair.Create(x, State.Parameters.GetValueOrDefault(x, State.Defaults[x])));

        private IEnumerable<KeyValuePair<int, string>> Group(int group) => Values().Where(x => x.Key / 1000 == group);

        private IEnumerable<KeyValuePair<int, string>> Page(int group, int page) => Group(group).Skip(page * PageSize).Take(PageSize);

        private bool Store()
        {
            if (State.Locked)
                return false;
            foreach (var (id, value) in State.Pending)
                State.Parameters[id] = value;
            State.Pending.Clear();
            return true;
        }
    }
}
