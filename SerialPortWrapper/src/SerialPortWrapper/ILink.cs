using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;

namespace SerialPortWrapper
{
    /// <summary>
    /// One serial or Bluetooth connection. The Fill, ReadUntil, WaitFor and Write extensions are
    /// built on these members.
    /// </summary>
    public interface ILink
    {
        string Address { get; }

        bool LinkCreated { get; }

        bool Connected { get; }

        Task<Result> OpenAsync(string address, CancellationToken cancellationToken = default);

        void Close();

        /// <summary>
        /// Returns the number of bytes read. The extension loops stop on 0 or less.
        /// </summary>
        Task<int> ReadAsync(byte[] array, int offset, int count, CancellationToken cancellationToken);

        Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, byte[] expectedEnd = null);

        Task<Maybe<Response>> ReadAsync(byte[] protocolId, byte[] commandId, CancellationToken cancellationToken);

        Task<bool> WriteAsync(byte[] array, int offset, int count, CancellationToken cancellationToken);

        Task<Result> WriteAsync(ICommand command, CancellationToken token = default);
    }
}
