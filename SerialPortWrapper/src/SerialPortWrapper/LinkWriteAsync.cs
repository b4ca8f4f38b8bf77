/*
 * Extension overloads for writing to an ILink: those without a timeout forward the whole array or
 * segment to ILink.WriteAsync, while those with a timeout route the write through
 * ExecuteWithTimeoutAsync.ExecuteAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class LinkWriteAsync
    {
        public static Task<bool> WriteAsync(this ILink link, byte[] array, CancellationToken cancellationToken)
        {
            return link.WriteAsync(array, 0, array.Length, cancellationToken);
        }

        public static Task<bool> WriteAsync(this ILink link, ArraySegment<byte> arraySegment, CancellationToken cancellationToken)
        {
            return link.WriteAsync(arraySegment.Array, arraySegment.Offset, arraySegment.Count, cancellationToken);
        }

        public static Task<bool> WriteAsync(this ILink link, byte[] array, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return link.WriteAsync(array, 0, array.Length, timeout, cancellationToken);
        }

        public static Task<bool> WriteAsync(this ILink link, byte[] array, int offset, int count, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // The timeout becomes whole milliseconds by truncation, so 1.9 ms gives 1 and an
            // infinite -1 ms timeout gives -1; the write runs with the token that ExecuteAsync
            // supplies.
            return ExecuteWithTimeoutAsync.ExecuteAsync(token => link.WriteAsync(array, offset, count, token), (int)timeout.TotalMilliseconds, cancellationToken);
        }

        public static Task<bool> WriteAsync(this ILink link, ArraySegment<byte> arraySegment, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return link.WriteAsync(arraySegment.Array, arraySegment.Offset, arraySegment.Count, timeout, cancellationToken);
        }
    }
}
