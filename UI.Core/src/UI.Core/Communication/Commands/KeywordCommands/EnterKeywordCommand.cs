namespace UI.Core.Communication.Commands.KeywordCommands{
// ":cfg_keyword_enter:<keyword>\r" -> keyword answer (KeywordInfo).
public sealed class EnterKeywordCommand:TextCommand{public EnterKeywordCommand(string keyword):base($":cfg_keyword_enter:{keyword}\r"){}}}
