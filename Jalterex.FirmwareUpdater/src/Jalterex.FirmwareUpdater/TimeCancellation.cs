using System;
using System.Threading;

namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// Owns a linked token source. Dispose it to release the timer and the link to the caller's
    /// token.
    /// </summary>
    internal sealed class TimeCancellation : IDisposable
    {
        private readonly CancellationTokenSource _source;

        private TimeCancellation(int milliseconds, CancellationToken cancellationToken)
        {
            _source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _source.CancelAfter(milliseconds);
        }

        // Cancelled after the time, or sooner with the given token.
        public static TimeCancellation FromMilliseconds(int milliseconds, CancellationToken cancellationToken = default) => new TimeCancellation(milliseconds, cancellationToken);

        public CancellationToken Token => _source.Token;

        public void Dispose() => _source.Dispose();
    }
}
