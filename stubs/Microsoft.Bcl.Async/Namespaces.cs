// Stand-in for Microsoft.Bcl.Async (not served here): the package's namespaces that the project's files import.
// On .NET 4.0 they held the awaiter plumbing and stream extensions; the runtime has those now, so nothing is used from them.
namespace Microsoft.Threading.Tasks
{
    internal static class Namespace
    {
    }
}

namespace Microsoft.Runtime.CompilerServices
{
    internal static class Namespace
    {
    }
}
