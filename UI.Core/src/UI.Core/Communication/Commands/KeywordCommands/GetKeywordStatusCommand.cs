namespace UI.Core.Communication.Commands.KeywordCommands{
// ":cfg_keyword_status\r" -> keyword answer (KeywordInfo).
public sealed class GetKeywordStatusCommand:TextCommand{public static readonly GetKeywordStatusCommand Default=new GetKeywordStatusCommand();GetKeywordStatusCommand():base(":cfg_keyword_status\r"){}}}
