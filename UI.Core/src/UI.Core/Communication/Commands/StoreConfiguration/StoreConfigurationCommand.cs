namespace UI.Core.Communication.Commands.StoreConfiguration{
// ":cfg_store\r" -> "<CFG_STORE>:1\r" when saved, "<CFG_STORE>:0\r" when not.
public sealed class StoreConfigurationCommand:TextCommand{public StoreConfigurationCommand():base(":cfg_store\r"){}}}
