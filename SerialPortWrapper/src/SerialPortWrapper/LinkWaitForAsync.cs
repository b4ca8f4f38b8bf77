/*
 * Extension methods that read from an ILink until a given byte pattern (array, offset, count)
 * appears in the data received so far, returning true on a match and false on timeout,
 * cancellation or end of data; the received bytes are discarded. Public overloads fill in a whole
 * array, an ArraySegment or the infinite default timeout. WaitForAsyncImpl and ReceiveDataAsync
 * race a one-shot timer, the caller's token and the read loop on one TaskCompletionSource, and the
 * first TrySetResult wins.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class LinkWaitForAsync
    {
        /// <summary>
        /// -1 millisecond in ticks, read as infinite: the default overloads create no timer, and as
        /// a period it makes a created timer fire once.
        /// </summary>
        private const long InfiniteTicks = -10000;
        private const int InitialBufferSize = 1024;

        public static Task<bool> WaitForAsync(this ILink link, byte[] array, CancellationToken cancellationToken)
        {
            return WaitForAsyncImpl(link, array, 0, array.Length, new TimeSpan(InfiniteTicks), cancellationToken);
        }

        public static Task<bool> WaitForAsync(this ILink link, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            return WaitForAsyncImpl(link, array, offset, count, new TimeSpan(InfiniteTicks), cancellationToken);
        }

        public static Task<bool> WaitForAsync(this ILink link, ArraySegment<byte> arraySegment, CancellationToken cancellationToken)
        {
            return WaitForAsyncImpl(link, arraySegment.Array, arraySegment.Offset, arraySegment.Count, new TimeSpan(InfiniteTicks), cancellationToken);
        }

        public static Task<bool> WaitForAsync(this ILink link, byte[] array, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return WaitForAsyncImpl(link, array, 0, array.Length, timeout, cancellationToken);
        }

        public static Task<bool> WaitForAsync(this ILink link, byte[] array, int offset, int count, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return WaitForAsyncImpl(link, array, offset, count, timeout, cancellationToken);
        }

        public static Task<bool> WaitForAsync(this ILink link, ArraySegment<byte> arraySegment, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return WaitForAsyncImpl(link, arraySegment.Array, arraySegment.Offset, arraySegment.Count, timeout, cancellationToken);
        }

        private static async Task<bool> WaitForAsyncImpl(ILink link, byte[] array, int offset, int count, TimeSpan timeout, CancellationToken cancellationToken)
        {
            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
            using var receiving = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            Timer timerRegistration = null;
            var cancellationTokenRegistration = default(CancellationTokenRegistration);

            try
            {
                // A zero, negative or infinite timeout creates no timer, so only a match,
                // cancellation or end of data can finish.
                if (timeout > TimeSpan.Zero)
                {
                    timerRegistration = new Timer(x => ((TaskCompletionSource<bool>) x).TrySetResult(false),
                        completion, timeout, new TimeSpan(InfiniteTicks));
                }

                if (cancellationToken.CanBeCanceled)
                {
                    // Caller cancellation yields false rather than an exception.
                    cancellationTokenRegistration = cancellationToken.Register(x => ((TaskCompletionSource<bool>)x).TrySetResult(false), completion);
                }

                // Fire-and-forget; its outcome reaches the caller only through completion.
                ReceiveDataAsync(completion, link, array, offset, count, receiving.Token);

                return await completion.Task.ConfigureAwait(false);
            }
            finally
            {
                // Cancels the loop's pending read after any outcome so it stops consuming data
                // from the link.
                receiving.Cancel();
                cancellationTokenRegistration.Dispose();
                timerRegistration?.Dispose();
            }
        }

        private static async void ReceiveDataAsync(
            TaskCompletionSource<bool> completion,
            ILink link,
            byte[] array,
            int offset,
            int count,
            CancellationToken cancellationToken)
        {
            try
            {
                // Received data accumulates here from index 0 and serves only the pattern search.
                byte[] buffer = new byte[InitialBufferSize];

                int start = 0;
                int left = buffer.Length;

                while (!cancellationToken.IsCancellationRequested)
                {
                    int received = await link.ReadAsync(buffer, start, left, cancellationToken)
                        .ConfigureAwait(false);

                    // Zero or fewer bytes ends the loop, and the finally block then sets false.
                    if (received <= 0)
                        break;

                    start += received;
                    left -= received;

                    // Skips the search until at least count bytes have arrived; each search
                    // rescans the whole buffer, so a pattern split across reads is still found.
                    // Example: a 3-byte pattern with reads of 2 and 2 bytes skips the first check
                    // and searches 4 bytes on the second.
                    if (start >= count && Helpers.IndexOf(buffer, 0, start, array, offset, count) >= 0)
                    {
                        completion.TrySetResult(true);
                        break;
                    }

                    if (left == 0)
                    {
                        // Doubling: a full 1024-byte buffer becomes 2048 with left 1024.
                        Array.Resize(ref buffer, buffer.Length << 1);
                        left = buffer.Length - start;
                    }
                }

                buffer = null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation, from the caller or from the linked token cancelled in the caller's
                // finally, yields false.
                completion.TrySetResult(false);
            }
            catch (Exception e) // exception must have completion
            {
                // Any other exception faults the returned task.
                completion.TrySetException(e);
            }
            finally
            {
                // Guarantees completion when the loop ends without a match; it has no effect if a
                // result is already set.
                completion.TrySetResult(false);
            }
        }
    }
}
