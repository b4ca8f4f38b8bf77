using System.Linq;

namespace UI.Core.Communication.Commands{
// ":cfg_rdprop:<ids, decimal, comma separated>:<flags, decimal, comma separated>\r"; the answer is Amd's header (UI.Core.Helpers.Amd).
public sealed class ReadPropertiesCommand:TextCommand{public ReadPropertiesCommand(byte[]ids,byte[]flags):this(ids.Select(x=>(int)x).ToArray(),flags){}public ReadPropertiesCommand(int[]ids,byte[]flags):base($":cfg_rdprop:{string.Join(",",ids)}:{string.Join(",",flags)}\r"){}}}
