using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class DisableLogCommand:ICommand{readonly byte[]_bytes;static DisableLogCommand _default;public static DisableLogCommand Default=>_default??(_default=new DisableLogCommand());DisableLogCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(".log:0\r");}public byte[]Bytes=>_bytes;}}
