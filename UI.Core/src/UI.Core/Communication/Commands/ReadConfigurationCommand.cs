using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class ReadConfigurationCommand:ICommand{static ReadConfigurationCommand _default;readonly byte[] _bytes;public static ReadConfigurationCommand Default=>_default??(_default=new ReadConfigurationCommand());ReadConfigurationCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(":cfg_getcfg\r");}public byte[]Bytes=>_bytes;}}
