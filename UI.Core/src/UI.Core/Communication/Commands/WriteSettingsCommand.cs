namespace UI.Core.Communication.Commands{
// ":cfg_wrset\r", no answer.
public sealed class WriteSettingsCommand:TextCommand{public WriteSettingsCommand():base(":cfg_wrset\r"){}}}
