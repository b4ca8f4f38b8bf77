// Stand-in for the device (a vehicle tracker): its plain text commands. ":cfg_info:?" answers
// "<CFG_INFO>:<imei>,<fm type>,<hw version>,<firmware version>", ":cfg_connect" "<CFG_CONNECT>", ":cfg_disconnect" locks a
// keyword again and answers nothing, ".reset" restarts the device (no answer; the links drop for a moment). The log
// (".log:<0|1>") is Simulator.Capture.cs's.
namespace DeviceSimulator
{
    public sealed partial class Simulator
    {
        private void AddTextHandlers()
        {
            _textHandlers[":cfg_info:?"] = (c, line) =>
                Ascii($"<CFG_INFO>:{State.Imei},{State.Type.ToString().ToUpperInvariant()},{State.HwVersion},{State.FirmwareVersion}\r");
            _textHandlers[":cfg_connect"] = (c, line) => Ascii("<CFG_CONNECT>\r");
            _textHandlers[":cfg_disconnect"] = (c, line) =>
            {
                State.Unlocked = false;
                return null;
            };
            _textHandlers[".reset"] = (c, line) =>
            {
                State.Unlocked = false;
                State.Pending.Clear();
                c.Restart = true;
                return null;
            };
        }
    }
}
