/*
 * Declares no members, so only its zero value exists.
 */
namespace UI.Core.Conventions
{
    public enum SimStatus
    {
    }
}
