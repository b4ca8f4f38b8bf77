using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class DisconnectCommand:ICommand{readonly byte[] _bytes;static DisconnectCommand _default;public static DisconnectCommand Default=>_default??(_default=new DisconnectCommand());DisconnectCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(":cfg_disconnect\r");}public byte[]Bytes=>_bytes;}}
