/*
 * Encodes the device reset command as carriage-return-terminated ASCII once per instance and
 * exposes those bytes through Bytes.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class RebootCommand : ICommand
    {
        private readonly byte[] _bytes;

        public RebootCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(".reset\r");
        }

        public byte[] Bytes => _bytes;

        public static RebootCommand Default = new RebootCommand();
    }
}
