/*
 * Member-less marker interface; implementing it adds no obligations.
 */
namespace UI.Core.Communication.Interfaces
{
    public interface IDeviceInfo
    {
    }
}
