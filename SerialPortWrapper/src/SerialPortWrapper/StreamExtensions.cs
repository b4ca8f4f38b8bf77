using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper
{
    public static class StreamExtensions
    {
        public static Task<int> ReadAsyncWithCancellation(this Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            stream.ReadAsync(buffer, offset, count, cancellationToken).WaitAsync(cancellationToken);

        public static Task WriteAsyncWithCancellation(this Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            stream.WriteAsync(buffer, offset, count, cancellationToken).WaitAsync(cancellationToken);
    }
}
