/*
 * Whether a port has appeared or been removed.
 */
namespace UI.Core.DiscoveringServices
{
    public enum PortState
    {
        Removed,
        Arrived
    }
}
