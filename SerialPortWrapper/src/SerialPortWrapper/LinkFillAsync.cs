/*
 * Extension methods that keep reading from an ILink until a caller's buffer range is completely
 * filled, and return true only when every requested byte arrived. The three public overloads turn
 * a whole array, an offset and count, or an ArraySegment into one range and hand it to a single
 * private loop. Cancellation, a read returning zero or less, or a cancellation exception each end
 * the loop with false instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class LinkFillAsync
    {
        public static Task<bool> FillAsync(this ILink link, byte[] array, CancellationToken cancellationToken)
        {
            return FillAsyncImpl(link, array, 0, array.Length, cancellationToken);
        }

        public static Task<bool> FillAsync(this ILink link, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            return FillAsyncImpl(link, array, offset, count, cancellationToken);
        }

        public static Task<bool> FillAsync(this ILink link, ArraySegment<byte> arraySegment, CancellationToken cancellationToken)
        {
            return FillAsyncImpl(link, arraySegment.Array, arraySegment.Offset, arraySegment.Count, cancellationToken);
        }

        private static async Task<bool> FillAsyncImpl(ILink link, byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            // An empty request succeeds at once, before any argument check, so a null link or
            // array with count zero still yields true.
            if (count == 0)
                return true;

            if (link == null) throw new ArgumentNullException(nameof(link));
            if (array == null) throw new ArgumentNullException(nameof(array));
            // The offset must index an existing element and offset plus count must not pass the
            // array's end.
            if (offset < 0 || array.Length <= offset) throw new ArgumentOutOfRangeException(nameof(offset));
            if (count < 0 || array.Length < offset + count) throw new ArgumentOutOfRangeException(nameof(count));

            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    int received = await link.ReadAsync(array, offset, count, cancellationToken)
                        .ConfigureAwait(false);

                    // A read of zero or less ends the loop with count still positive, so the
                    // result is false.
                    if (received <= 0)
                        break;

                    // Each read lands right after the previous one, so the range fills front to
                    // back.
                    offset += received;
                    count -= received;

                    if (count <= 0)
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            // Example: count 10 with reads of 4 then 6 leaves count 0 and gives true; leaving the
            // loop on cancellation with bytes missing gives false.
            return count == 0;
        }
    }
}
