using System;
using System.Threading;

namespace Jalterex.FirmwareUpdater
{
    internal sealed class TimeCancellation : IDisposable
    {
        private readonly CancellationTokenSource _source;

        private TimeCancellation(int milliseconds) => _source = new CancellationTokenSource(milliseconds);

        public static TimeCancellation FromMilliseconds(int milliseconds) => new TimeCancellation(milliseconds);

        public CancellationToken Token => _source.Token;

        public void Dispose() => _source.Dispose();
    }
}
