using System.Linq;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    // Payload of the FileManagement command: [FileManagementCommand 1][parameter count 1] then per parameter [FileManagementRequestParameter 1][value length 2: BE][value].
    public sealed class FileManagement
    {
        private readonly FileManagementCommand _command;
        private readonly FileManagementParameter[] _parameters;

        public FileManagement(FileManagementCommand command, params FileManagementParameter[] parameters)
        {
            _command = command;
            _parameters = parameters;
        }

        /// <summary>
        /// The count is truncated to one byte, so 256 parameters would encode as 0. Two parameters
        /// give the header [command, 0x02].
        /// </summary>
        public byte[] ToBytes() => new[] { (byte)_command, (byte)_parameters.Length }.Concat(_parameters.SelectMany(p => p.ToBytes())).ToArray();
    }
}
