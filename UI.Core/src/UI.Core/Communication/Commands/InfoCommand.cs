using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class InfoCommand:ICommand{readonly byte[]_bytes;static InfoCommand _default;public static InfoCommand Default=>_default??(_default=new InfoCommand());InfoCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(":cfg_info:?\r");}public byte[]Bytes=>_bytes;}}
