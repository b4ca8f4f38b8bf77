// Stand-in for the device (a vehicle tracker): keyword, lock and SIM PIN. A set keyword locks the configuration until it
// is entered or the unlock code is given; ":cfg_disconnect", a closed link and a restart lock it again. Keyword commands
// (":cfg_keyword_set:<kw>,<repeat>", ":cfg_keyword_enter:<kw>", ":cfg_keyword_change:<old>,<new>", ":cfg_keyword_status",
// ":cfg_keyword_remove", ":cfg_amdkey:<hex>" with FF = remove, ":cfg_unlock:<code>") answer "<KEYWORD>:<set>,<unlocked>",
// or "<KEYWORD_ERROR>:<reason>" when refused. The unlock code is 4 bytes made from the IMEI and the keyword (all 0 while
// unlocked): ":cfg_unlock:?" answers "<UC>" + the 4 bytes, ":cfg_unlock_code" "<UNLCKCODE>:<8 hex digits>".
// ":cfg_pin_op:<operation>,<current>,<new>" (UI.Core.Conventions.SimPinOperationCode: 0 enter PIN, 1 change PIN,
// 2 enable PIN, 3 disable PIN, 4 enter PUK with a new PIN) answers "<PIN_OP>:<status>,<retries left>": status 0 done,
// 1 wrong PIN or PUK, 2 invalid new PIN, 3 SIM blocked (PUK needed), 4 unknown operation.
using System;
using System.Linq;
using System.Text;

namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private void AddSecurityHandlers()
        {
            _textHandlers[":cfg_keyword_status"] = (c, line) => KeywordAnswer(null);
            _textHandlers[":cfg_keyword_set:"] = (c, line) => Arguments(line) is var a && (a.Length != 2 || a[0] != a[1]) ? KeywordAnswer("keywords differ") : SetKeyword(a[0]);
            _textHandlers[":cfg_keyword_enter:"] = (c, line) =>
            {
                State.Unlocked = State.Keyword == null || Arguments(line)[0] == State.Keyword;
                return KeywordAnswer(null);
            };
            _textHandlers[":cfg_keyword_change:"] = (c, line) => Arguments(line) is var a && (a.Length != 2 || a[0] != State.Keyword)
                ? KeywordAnswer("wrong keyword") : SetKeyword(a[1], true);
            _textHandlers[":cfg_keyword_remove"] = (c, line) => RemoveKeyword();
            _textHandlers[":cfg_amdkey:"] = (c, line) => Arguments(line)[0] is var hex && hex == "FF" ? RemoveKeyword()
                : hex.Length % 2 == 0 && hex.All(Uri.IsHexDigit) ? SetKeyword(Encoding.ASCII.GetString(Convert.FromHexString(hex))) : KeywordAnswer("invalid keyword");
            _textHandlers[":cfg_unlock:"] = (c, line) =>
            {
                State.Unlocked |= State.Locked && string.Equals(Arguments(line)[0], Convert.ToHexString(UnlockCode()), StringComparison.OrdinalIgnoreCase);
                return KeywordAnswer(null);
            };
            _textHandlers[":cfg_unlock:?"] = (c, line) => Ascii("<UC>").Concat(UnlockCode()).Append((byte)'\r').ToArray();
            _textHandlers[":cfg_unlock_code"] = (c, line) => Ascii($"<UNLCKCODE>:{Convert.ToHexString(UnlockCode())}\r");
            _textHandlers[":cfg_pin_op:"] = (c, line) => Ascii($"<PIN_OP>:{SimPinOperation(Arguments(line))}\r");
        }

        private static string[] Arguments(string line) => line.Substring(line.IndexOf(':', 1) + 1).Split(',');

        private byte[] KeywordAnswer(string refusal) => Ascii(refusal != null
            ? $"<KEYWORD_ERROR>:{refusal}\r"
            : $"<KEYWORD>:{(State.Keyword != null ? 1 : 0)},{(State.Locked ? 0 : 1)}\r");

        private byte[] SetKeyword(string keyword, bool change = false)
        {
            if (State.Locked && !change)
                return KeywordAnswer("locked");
            if (keyword.Length is 0 or > 16 || keyword.Any(x => x is ',' or ';' or < ' ' or > '~'))
                return KeywordAnswer("invalid keyword");
            State.Keyword = keyword;
            State.Unlocked = true;
            return KeywordAnswer(null);
        }

        private byte[] RemoveKeyword()
        {
            if (State.Locked)
                return KeywordAnswer("locked");
            State.Keyword = null;
            return KeywordAnswer(null);
        }

        private byte[] UnlockCode() => State.Locked ? Be(Crc16(Ascii(State.Imei)), 2).Concat(Be(Crc16(Ascii(State.Keyword)), 2)).ToArray() : new byte[4];

        private string SimPinOperation(string[] a)
        {
            if (a.Length != 3 || !int.TryParse(a[0], out var operation) || operation is < 0 or > 4)
                return $"4,{State.SimPinRetries}";
            if (operation == 4)
            {
                if (State.SimPukRetries == 0 || a[1] != State.SimPuk)
                    return $"1,{State.SimPukRetries = Math.Max(0, State.SimPukRetries - 1)}";
                if (!ValidPin(a[2]))
                    return $"2,{State.SimPukRetries}";
                (State.SimPin, State.SimPinRetries, State.SimPukRetries) = (a[2], 3, 10);
                return $"0,{State.SimPinRetries}";
            }

            if (State.SimPinRetries == 0)
                return $"3,{State.SimPukRetries}";
            if (a[1] != State.SimPin)
                return $"1,{--State.SimPinRetries}";
            if (operation == 1 && !ValidPin(a[2]))
                return $"2,{State.SimPinRetries}";
            State.SimPinRetries = 3;
            if (operation == 1)
                State.SimPin = a[2];
            else if (operation >= 2)
                State.SimPinEnabled = operation == 2;
            return $"0,{State.SimPinRetries}";
        }

        private static bool ValidPin(string pin) => pin.Length is >= 4 and <= 8 && pin.All(char.IsDigit);
    }
}
