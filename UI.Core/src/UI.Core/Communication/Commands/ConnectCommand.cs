using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class ConnectCommand:ICommand{static ConnectCommand _default;public static ConnectCommand Default=>_default??(_default=new ConnectCommand());readonly byte[] _bytes;ConnectCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(":cfg_connect\r");}public byte[]Bytes=>_bytes;}}
