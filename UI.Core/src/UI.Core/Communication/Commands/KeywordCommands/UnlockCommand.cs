namespace UI.Core.Communication.Commands.KeywordCommands{
// Default: ":cfg_unlock:?\r" -> "<UC>" + 4 raw bytes of the unlock code + "\r" (bytes 4..7 are shown in hex).
// With a code: ":cfg_unlock:<code>\r" -> keyword answer (KeywordInfo).
public sealed class UnlockCommand:TextCommand{public static readonly UnlockCommand Default=new UnlockCommand("?");public UnlockCommand(string code):base($":cfg_unlock:{code}\r"){}}}
