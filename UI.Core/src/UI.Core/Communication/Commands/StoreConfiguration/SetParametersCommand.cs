using System.Collections.Generic;

namespace UI.Core.Communication.Commands.StoreConfiguration{
// ":cfg_setparam:<id>:<value>;<id>:<value>...\r" (at most 256 characters of parameters, values without ';' and '\r') -> "<SETPARAM_RESULT>:<parameters accepted>\r".
public sealed class SetParametersCommand:TextCommand{const int MaxLength=256;SetParametersCommand(List<string>parameters):base($":cfg_setparam:{string.Join(";",parameters)}\r"){ParameterCount=parameters.Count;}public int ParameterCount{get;}
public static IEnumerable<SetParametersCommand>Create(IEnumerable<SetParameter>parameters){var chunk=new List<string>();var length=0;foreach(var p in parameters){if(chunk.Count>0&&length+p.CommandText.Length>MaxLength){yield return new SetParametersCommand(chunk);chunk=new List<string>();length=0;}chunk.Add(p.CommandText);length+=p.CommandText.Length+1;}if(chunk.Count>0)yield return new SetParametersCommand(chunk);}}}
