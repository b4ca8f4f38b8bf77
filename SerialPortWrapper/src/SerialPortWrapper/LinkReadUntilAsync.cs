/*
 * Extension methods that read from an ILink into a growing buffer until a byte, a byte sequence or
 * a caller predicate matches the data received so far, then return that data. ReadUntilAsyncImpl
 * races three completers on one TaskCompletionSource: an optional one-shot timer, the caller's
 * token and the fire-and-forget ReceiveDataAsync loop, and whichever calls TrySetResult first
 * decides the result. A null result means timeout, cancellation or end of data. The finally block
 * cancels a linked token so the loop stops reading once the caller has its answer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class LinkReadUntilAsync
    {
        /// <summary>
        /// -10000 ticks is -1 millisecond, which Timer treats as infinite: as a period it makes the
        /// timer fire once, and as a timeout it is not positive, so no timer is created.
        /// </summary>
        private const long InfiniteTicks = -10000;
        /// <summary>
        /// Starting buffer size in bytes; the buffer doubles whenever it fills.
        /// </summary>
        private const int InitialBufferSize = 1024;

        public static Task<byte[]> ReadUntilAsync(this ILink link, byte expected, CancellationToken cancellationToken)
        {
            // The predicate gets the buffer, start 0 and the byte count received so far, and a
            // non-negative index from Helpers.IndexOf counts as a match.
            return ReadUntilAsyncImpl(link, x => Helpers.IndexOf(x.Item1, x.Item2, x.Item3, expected) >= 0, new TimeSpan(InfiniteTicks), cancellationToken);
        }

        public static Task<byte[]> ReadUntilAsync(this ILink link, byte[] expected, CancellationToken cancellationToken)
        {
            return ReadUntilAsyncImpl(link, x => Helpers.IndexOf(x.Item1, x.Item2, x.Item3, expected) >= 0, new TimeSpan(InfiniteTicks), cancellationToken);
        }

        public static Task<byte[]> ReadUntilAsync(this ILink link, byte expected, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return ReadUntilAsyncImpl(link, x => Helpers.IndexOf(x.Item1, x.Item2, x.Item3, expected) >= 0, timeout, cancellationToken);
        }

        public static Task<byte[]> ReadUntilAsync(this ILink link, byte[] expected, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return ReadUntilAsyncImpl(link, x => Helpers.IndexOf(x.Item1, x.Item2, x.Item3, expected) >= 0, timeout, cancellationToken);
        }

        /// <summary>
        /// A custom predicate is called after every successful read with (buffer, 0, bytes received
        /// so far); the buffer itself may be longer than that count.
        /// </summary>
        public static Task<byte[]> ReadUntilAsync(this ILink link, Func<(byte[], int, int), bool> predicate, CancellationToken cancellationToken)
        {
            return ReadUntilAsyncImpl(link, predicate, new TimeSpan(InfiniteTicks), cancellationToken);
        }

        public static Task<byte[]> ReadUntilAsync(this ILink link, Func<(byte[], int, int), bool> predicate, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return ReadUntilAsyncImpl(link, predicate, timeout, cancellationToken);
        }

        private static async Task<byte[]> ReadUntilAsyncImpl(ILink link, Func<(byte[], int, int), bool> predicate, TimeSpan timeout, CancellationToken cancellationToken)
        {
            TaskCompletionSource<byte[]> completion = new TaskCompletionSource<byte[]>();
            using var receiving = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            Timer timerRegistration = null;
            var cancellationTokenRegistration = default(CancellationTokenRegistration);

            try
            {
                // A zero, negative or infinite timeout creates no timer, so only a match,
                // cancellation or end of data can finish.
                if (timeout > TimeSpan.Zero)
                {
                    timerRegistration = new Timer(x => ((TaskCompletionSource<byte[]>) x).TrySetResult(null),
                        completion, timeout, new TimeSpan(InfiniteTicks));
                }

                if (cancellationToken.CanBeCanceled)
                {
                    // Caller cancellation completes with null instead of throwing, through the
                    // same TrySetResult race.
                    cancellationTokenRegistration = cancellationToken.Register(x => ((TaskCompletionSource<byte[]>)x).TrySetResult(null), completion);
                }

                // Not awaited: the loop reports only through completion, and its catch blocks
                // route failures there.
                ReceiveDataAsync(completion, link, predicate, receiving.Token);

                return await completion.Task.ConfigureAwait(false);
            }
            finally
            {
                // Runs after any outcome, including timeout, so a read still pending in the loop
                // is cancelled and the loop stops.
                receiving.Cancel();
                cancellationTokenRegistration.Dispose();
                timerRegistration?.Dispose();
            }
        }

        private static async void ReceiveDataAsync(
            TaskCompletionSource<byte[]> completion,
            ILink link,
            Func<(byte[], int, int), bool> predicate,
            CancellationToken cancellationToken)
        {
            try
            {
                byte[] buffer = new byte[InitialBufferSize];

                int start = 0;
                int left = buffer.Length;

                while (!cancellationToken.IsCancellationRequested)
                {
                    int received = await link.ReadAsync(buffer, start, left, cancellationToken)
                        .ConfigureAwait(false);

                    if (received <= 0)
                        break;

                    start += received;
                    left -= received;

                    // The predicate sees all accumulated bytes from index 0, so a terminator split
                    // across two reads is still found.
                    if (start >= 0 && predicate((buffer, 0, start)))
                    {
                        if (buffer.Length != start)
                        {
                            // Trims to the bytes received; the returned array ends at the last
                            // read, which may include bytes after the match.
                            Array.Resize(ref buffer, start);
                        }
                        
                        completion.TrySetResult(buffer);
                        break;
                    }

                    if (left == 0)
                    {
                        // Example: after 1024 bytes the buffer grows to 2048 and left becomes
                        // 1024, keeping start plus left equal to the buffer length.
                        Array.Resize(ref buffer, buffer.Length << 1);
                        left = buffer.Length - start;
                    }
                }

                buffer = null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation, from the caller or from the linked token cancelled after a
                // timeout, yields null.
                completion.TrySetResult(null);
            }
            catch (Exception e) // exception must have completion
            {
                // Other failures, such as an exception from ReadAsync, fault the caller's task.
                completion.TrySetException(e);
            }
            finally
            {
                // Covers a loop that ends without a match, after a zero-length read or on
                // cancellation; it does nothing when completion is already set.
                completion.TrySetResult(null);
            }
        }
    }
}
