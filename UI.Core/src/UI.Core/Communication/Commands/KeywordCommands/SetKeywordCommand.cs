namespace UI.Core.Communication.Commands.KeywordCommands{
// ":cfg_keyword_set:<keyword>,<keyword repeat>\r" -> keyword answer (KeywordInfo).
public sealed class SetKeywordCommand:TextCommand{public SetKeywordCommand(string keyword,string keywordRepeat):base($":cfg_keyword_set:{keyword},{keywordRepeat}\r"){}}}
