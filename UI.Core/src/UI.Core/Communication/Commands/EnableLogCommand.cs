using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class EnableLogCommand:ICommand{readonly byte[]_bytes;static EnableLogCommand _default;public static EnableLogCommand Default=>_default??(_default=new EnableLogCommand());EnableLogCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(".log:1\r");}public byte[]Bytes=>_bytes;}}
