/*
 * Holds one count of an AsyncSemaphore together with the ILink it guards; LockAsync waits for the
 * count and Dispose returns it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core.Helpers;

namespace UI.Core.Communication
{
    public sealed class LinkGuard : IDisposable
    {
        private AsyncSemaphore _semaphore;

        /// <summary>
        /// Waits for nothing: the caller must already hold a count of the semaphore, as LockAsync
        /// does.
        /// </summary>
        public LinkGuard(AsyncSemaphore semaphore, ILink link)
        {
            _semaphore = semaphore;
            Link = link;
        }

        public ILink Link { get; }

        public static async Task<LinkGuard> LockAsync(ILink link, AsyncSemaphore semaphore, CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new LinkGuard(semaphore, link);
        }

        /// <summary>
        /// Interlocked.Exchange clears the field before releasing, so only the first Dispose
        /// releases; later or concurrent calls see null and do nothing.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
    }
}
