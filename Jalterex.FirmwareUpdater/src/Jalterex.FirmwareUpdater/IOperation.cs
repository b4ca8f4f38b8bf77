namespace Jalterex.FirmwareUpdater;

using System.Threading;
using System.Threading.Tasks;

public interface IOperation<TResult>
{
    /// <summary>
    /// One step run against a port. How the timeout is read is up to each implementation.
    /// </summary>
    Task<TResult> TryExecute(IPort port, int timeout, CancellationToken cancellationToken);
}
