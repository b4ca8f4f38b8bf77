/*
 * The two states of a discovery run.
 */
namespace UI.Core.DiscoveringServices
{
    public enum DiscoveringState
    {
        Stopped,
        Running
    }
}
