namespace UI.Core.Communication.Commands.KeywordCommands{
// ":cfg_unlock_code\r" -> "<UNLCKCODE>:<unlock code>\r".
public sealed class GetKeywordUnlockCommand:TextCommand{public static readonly GetKeywordUnlockCommand Default=new GetKeywordUnlockCommand();GetKeywordUnlockCommand():base(":cfg_unlock_code\r"){}}}
