using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Commands.SIMCommands{
// The SIM PIN operation (SimPinOperationCommand) -> "<PIN_OP>:<status>,<retries left>\r" (SimOperationResponse).
public sealed class SimCommand:ICommand{public SimCommand(SimPinOperationCode operationCode,string currentPin,string newPin){Bytes=new SimPinOperationCommand(operationCode,currentPin,newPin).Bytes;}public byte[]Bytes{get;}}}
