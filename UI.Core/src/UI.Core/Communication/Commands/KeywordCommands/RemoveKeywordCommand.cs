namespace UI.Core.Communication.Commands.KeywordCommands{
// ":cfg_keyword_remove\r" -> keyword answer (KeywordInfo).
public sealed class RemoveKeywordCommand:TextCommand{public static readonly RemoveKeywordCommand Default=new RemoveKeywordCommand();RemoveKeywordCommand():base(":cfg_keyword_remove\r"){}}}
