using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Commands{
/// <summary>
/// Bytes are fixed at construction, and the code is sent as its integer value: a code of 1 with
/// PINs "1234" and "5678" gives ":cfg_pin_op:1,1234,5678\r". A null PIN becomes an empty field.
/// </summary>
public sealed class SimPinOperationCommand:ICommand{readonly byte[]_bytes;readonly SimPinOperationCode _operationCode;readonly string _currentPin;readonly string _newPin;public SimPinOperationCommand(SimPinOperationCode operationCode,string currentPin,string newPin){_operationCode=operationCode;_currentPin=currentPin;_newPin=newPin;_bytes=System.Text.Encoding.ASCII.GetBytes(string.Format(":cfg_pin_op:{0},{1},{2}\r",(int)OperationCode,CurrentPin,NewPin));}
/// <summary>
/// Defines type of the operation
/// </summary>
public SimPinOperationCode OperationCode=>_operationCode;
/// <summary>
/// Current PIN
/// </summary>
public string CurrentPin=>_currentPin;
/// <summary>
/// PIN that will be set (if provided values are correct)
/// </summary>
public string NewPin=>_newPin;
public byte[]Bytes=>_bytes;}}
