using SerialPortWrapper;

namespace UI.Core.Communication.Commands{public class TextCommand:ICommand{public TextCommand(string text){Bytes=System.Text.Encoding.ASCII.GetBytes(text);}public byte[]Bytes{get;}}}
