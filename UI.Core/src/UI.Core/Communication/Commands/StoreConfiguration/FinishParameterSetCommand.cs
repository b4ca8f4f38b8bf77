namespace UI.Core.Communication.Commands.StoreConfiguration{
// Ends a parameter set by storing it: ":cfg_store\r" -> "<CFG_STORE>:1\r".
public sealed class FinishParameterSetCommand:TextCommand{public static readonly FinishParameterSetCommand Default=new FinishParameterSetCommand();FinishParameterSetCommand():base(":cfg_store\r"){}}}
