/*
 * Serves as an async lock with one slot: TryWait takes it only when it is free, and WaitAsync
 * waits for it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace UI.Core.Helpers
{
    public sealed class AsyncSemaphore
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public bool TryWait() => _semaphore.Wait(0);

        public Task WaitAsync() => _semaphore.WaitAsync();

        public Task WaitAsync(CancellationToken cancellationToken) => _semaphore.WaitAsync(cancellationToken);

        public void Release()
        {
            // Releasing only when the count is zero keeps an extra Release from throwing
            // SemaphoreFullException.
            if (_semaphore.CurrentCount == 0)
                _semaphore.Release();
        }
    }
}
