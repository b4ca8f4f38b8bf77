using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands{
// Sets the keyword (SetKeywordCommand) or, with set = false, enters it (EnterKeywordCommand).
public sealed class KeywordCommand:ICommand{public KeywordCommand(string keyword,bool set=true){Bytes=set?new SetKeywordCommand(keyword,keyword).Bytes:new EnterKeywordCommand(keyword).Bytes;}public byte[]Bytes{get;}}}
