/*
 * The two run states of a discovering service.
 */
namespace UI.Core.DiscoveringServices
{
    public enum DiscoveringServiceState
    {
        Stop,
        Run
    }
}
