/*
 * Encodes one file management parameter as [parameter id 1][value length 2][value], the
 * per-parameter layout that FileManagement.ToBytes concatenates.
 */
using System.Linq;
using SerialPortWrapper;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class FileManagementParameter
    {
        private readonly FileManagementRequestParameter _parameter;
        private readonly byte[] _value;

        public FileManagementParameter(FileManagementRequestParameter parameter, byte[] value)
        {
            _parameter = parameter;
            _value = value;
        }

        /// <summary>
        /// A 3-byte value gives 6 bytes: the id byte, the two length bytes from EndianBitConverter,
        /// then the value.
        /// </summary>
        public byte[] ToBytes() => new[] { (byte)_parameter }.Concat(EndianBitConverter.GetBytes((ushort)_value.Length)).Concat(_value).ToArray();
    }
}
