/*
 * Single-read convenience overloads that pass a whole array or an ArraySegment to ILink.ReadAsync;
 * unlike FillAsync they do not loop, so whatever that one read returns is returned as is.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class LinkReadAsync
    {
        public static Task<int> ReadAsync(this ILink link, byte[] array, CancellationToken cancellationToken)
        {
            return link.ReadAsync(array, 0, array.Length, cancellationToken);
        }

        public static Task<int> ReadAsync(this ILink link, ArraySegment<byte> arraySegment, CancellationToken cancellationToken)
        {
            return link.ReadAsync(arraySegment.Array, arraySegment.Offset, arraySegment.Count, cancellationToken);
        }
    }
}
