/*
 * Runs a caller-supplied asynchronous operation under a time limit that also follows an outer
 * cancellation token. Each overload builds a CancellationTokenSource that cancels itself after
 * timeout milliseconds. When the caller's token can be canceled, it registers a callback that
 * cancels that same source, so the operation gets one token tripped by whichever fires first. The
 * overloads differ only in passing a state value and in returning a result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class ExecuteWithTimeoutAsync
    {

        public static async Task ExecuteAsync(Func<CancellationToken, Task> function, int timeout, CancellationToken cancellationToken)
        {
            // The timeout follows CancellationTokenSource rules: -1 means no limit and other
            // negatives throw. The registration is disposed before the source once the task
            // completes. For a token that cannot be canceled, the default registration's dispose
            // does nothing.
            using (var cts = new CancellationTokenSource(timeout))
            using (cancellationToken.CanBeCanceled ? cancellationToken.Register(x => ((CancellationTokenSource)x).Cancel(), cts) : default(CancellationTokenRegistration))
                await function(cts.Token).ConfigureAwait(false);
        }

        public static async Task ExecuteAsync<TState>(Func<TState, CancellationToken, Task> function, TState state, int timeout, CancellationToken cancellationToken)
        {
            using (var cts = new CancellationTokenSource(timeout))
            using (cancellationToken.CanBeCanceled ? cancellationToken.Register(x => ((CancellationTokenSource)x).Cancel(), cts) : default(CancellationTokenRegistration))
                await function(state, cts.Token).ConfigureAwait(false);
        }

        public static async Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> function, int timeout, CancellationToken cancellationToken)
        {
            using (var cts = new CancellationTokenSource(timeout))
            using (cancellationToken.CanBeCanceled ? cancellationToken.Register(x => ((CancellationTokenSource)x).Cancel(), cts) : default(CancellationTokenRegistration))
                return await function(cts.Token).ConfigureAwait(false);
        }

        public static async Task<T> ExecuteAsync<T, TState>(Func<TState, CancellationToken, Task<T>> function, TState state, int timeout, CancellationToken cancellationToken)
        {
            using (var cts = new CancellationTokenSource(timeout))
            using (cancellationToken.CanBeCanceled ? cancellationToken.Register(x => ((CancellationTokenSource)x).Cancel(), cts) : default(CancellationTokenRegistration))
                return await function(state, cts.Token).ConfigureAwait(false);
        }
    }
}
