/*
 * Declares an empty class with no members or state.
 */
namespace UI.Core.Services.ExtensionsService
{
    public sealed class Key
    {
    }
}
