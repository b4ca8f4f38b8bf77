namespace UI.Core.Communication.Commands.KeywordCommands{
// ":cfg_keyword_change:<old keyword>,<new keyword>\r" -> keyword answer (KeywordInfo).
public sealed class ChangeKeywordCommand:TextCommand{public ChangeKeywordCommand(string oldKeyword,string newKeyword):base($":cfg_keyword_change:{oldKeyword},{newKeyword}\r"){}}}
