using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public sealed class ResetToDefaultCommand:ICommand{readonly byte[]_bytes;static ResetToDefaultCommand _default;public static ResetToDefaultCommand Default=>_default??(_default=new ResetToDefaultCommand());ResetToDefaultCommand(){_bytes=System.Text.Encoding.ASCII.GetBytes(":cfg_default\r");}public byte[]Bytes=>_bytes;}}
