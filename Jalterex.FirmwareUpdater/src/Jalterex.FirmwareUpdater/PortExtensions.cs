using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater;

/// <summary>
/// Every overload encodes text with Encoding.ASCII, so characters outside 0-127 are sent as '?' and
/// a null string throws before anything is written. The overload without a timeout passes
/// Timeout.Infinite. The TimeSpan overload truncates to whole milliseconds: 1.9 ms becomes 1, 10 s
/// becomes 10000, and Timeout.InfiniteTimeSpan (-10000 ticks) becomes -1, the same as
/// Timeout.Infinite. Spans longer than int.MaxValue milliseconds do not fit the int timeout.
/// </summary>
public static class PortWriteStringAsync
{
    /// <summary>
    /// Asynchronously writes a string of characters to the port.
    /// </summary>
    /// <param name="port">The target <see cref="IPort"/></param>.
    /// <param name="text">The target string to send.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the write operation.</param>
    /// <returns>A task that represents the asynchronous write operation. The value of its Result parameter contains true if data was written successfully, false otherwise.</returns>
    public static Task<bool> WriteStringAsync(this IPort port, string text, CancellationToken cancellationToken = default) =>
        PortWriteAsync.WriteAsync(port, Encoding.ASCII.GetBytes(text), Timeout.Infinite, cancellationToken);

    /// <summary>
    /// Asynchronously writes a string of characters to the port.
    /// </summary>
    /// <param name="port">The target <see cref="IPort"/></param>.
    /// <param name="text">The target string to send.</param>
    /// <param name="timeout">The amount milliseconds to wait for connection.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the write operation.</param>
    /// <returns>A task that represents the asynchronous write operation. The value of its Result parameter contains true if data was written successfully, false otherwise.</returns>
    public static Task<bool> WriteStringAsync(this IPort port, string text, int timeout, CancellationToken cancellationToken = default) =>
        PortWriteAsync.WriteAsync(port, Encoding.ASCII.GetBytes(text), timeout, cancellationToken);

    /// <summary>
    /// Asynchronously writes a string of characters to the port.
    /// </summary>
    /// <param name="port">The target <see cref="IPort"/></param>.
    /// <param name="text">The target string to send.</param>
    /// <param name="timeout">The <see cref="TimeSpan"/> to wait for connection.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the write operation.</param>
    /// <returns>A task that represents the asynchronous write operation. The value of its Result parameter contains true if data was written successfully, false otherwise.</returns>
    public static Task<bool> WriteStringAsync(this IPort port, string text, TimeSpan timeout, CancellationToken cancellationToken = default) =>
        PortWriteAsync.WriteAsync(port, Encoding.ASCII.GetBytes(text), (int)(timeout.Ticks / TimeSpan.TicksPerMillisecond), cancellationToken);
}
