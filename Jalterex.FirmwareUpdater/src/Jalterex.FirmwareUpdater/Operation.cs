namespace Jalterex.FirmwareUpdater;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Internal base that every operation in this assembly derives from.
/// </summary>
internal abstract class Operation<TResult> : IOperation<TResult>
{
    public abstract Task<TResult> TryExecute(IPort port, int timeout, CancellationToken cancellationToken);
}
