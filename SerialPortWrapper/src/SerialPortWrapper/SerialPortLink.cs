using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using log4net;

namespace SerialPortWrapper
{
    /// <summary>The link over a serial port. It opens without DTR/RTS, which a pseudo-terminal refuses.</summary>
    sealed class SerialPortLink : ILink
    {
        const int BaudRate = 115200;
        const int WriteTimeoutMilliseconds = 5000;
        ILog _log = LogManager.GetLogger("Serial link [-]");
        SerialPort _port;
        readonly SerialPortWriter _writer = new SerialPortWriter();
        readonly SerialPortReader _reader = new SerialPortReader();

        public string Address => _port?.PortName;

        public bool LinkCreated => _port != null;

        public bool Connected => _port?.IsOpen ?? false;

        public Task<Result> OpenAsync(string address, CancellationToken cancellationToken = default)
        {
            if (LinkCreated)
                return TaskEx.FromResult(Result.Fail($"Link not closed. Address {address} rejected", _log));
            if (string.IsNullOrEmpty(address))
                return TaskEx.FromResult(Result.Fail("No serial port given", _log));

            _log = LogManager.GetLogger($"Serial link [{address}]");
            return TaskEx.Run(() =>
            {
                var port = new SerialPort(address, BaudRate) { ReadTimeout = SerialPort.InfiniteTimeout };
                try
                {
                    port.Open();
                    _port = port;
                    return Result.Ok();
                }
                catch (Exception e)
                {
                    port.Dispose();
                    return Result.Fail(e.Message, _log);
                }
            }, cancellationToken);
        }

        public void Close()
        {
            var port = Interlocked.Exchange(ref _port, null);
            try
            {
                port?.Dispose();
            }
            catch (Exception e)
            {
                _log.Error("Close", e);
            }
        }

        public Task<int> ReadAsync(byte[] array, int offset, int count, CancellationToken cancellationToken) =>
            _reader.ReadAsync(_port, array, offset, count, cancellationToken);

        public Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, byte[] expectedEnd = null) =>
            Connected ? _reader.ReadAsync(_port, cancellationToken, expectedEnd) : TaskEx.FromResult(default(Maybe<Response>));

        public Task<Maybe<Response>> ReadAsync(byte[] protocolId, byte[] commandId, CancellationToken cancellationToken) =>
            Connected ? _reader.ReadAsync(_port, protocolId, commandId, cancellationToken) : TaskEx.FromResult(default(Maybe<Response>));

        public Task<bool> WriteAsync(byte[] array, int offset, int count, CancellationToken cancellationToken) =>
            _writer.WriteAsync(_port, array, offset, count, cancellationToken);

        public async Task<Result> WriteAsync(ICommand command, CancellationToken token = default)
        {
            if (!Connected)
                return Result.Fail("Serial port not open", _log);

            // A port whose device went away takes writes and never ends them: the write fails after a time instead,
            // and the port closes, as a Bluetooth link does, so that the next job reopens it.
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(token);
            limit.CancelAfter(WriteTimeoutMilliseconds);
            var result = await _writer.WriteAsync(_port, command, limit.Token).ConfigureAwait(false);
            if (result.IsFailure)
                Close();
            return result;
        }
    }
}
