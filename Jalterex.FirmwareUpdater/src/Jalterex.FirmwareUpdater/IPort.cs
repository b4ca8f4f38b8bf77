using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// In Port, failures come back as false or -1 rather than as exceptions.
    /// </summary>
    public interface IPort : IDisposable
    {
        DeviceType DeviceType { get; }
        void SetDeviceType(DeviceType deviceType);
        /// <summary>
        /// Timeouts are in milliseconds. Zero or less adds no limit beyond the token.
        /// </summary>
        Task<bool> OpenAsync(int timeout, CancellationToken cancellationToken = default);
        Task<bool> CloseAsync(int timeout, CancellationToken cancellationToken = default);
        Task<bool> WriteAsync(byte[] array, int offset, int count, int timeout = -1, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the number of bytes read, or -1 on failure, cancellation or a busy port.
        /// </summary>
        Task<int> ReadAsync(byte[] array, int offset, int count, int timeout = -1, CancellationToken cancellationToken = default);
        Task<bool> WaitForRemovalAsync(int timeout, CancellationToken cancellationToken = default);
        Task<bool> WaitForArrivalAsync(int timeout, CancellationToken cancellationToken = default);
    }
}
