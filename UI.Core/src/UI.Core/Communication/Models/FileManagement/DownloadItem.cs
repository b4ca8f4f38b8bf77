/*
 * Collects chunks keyed by number and joins them in ascending order, and IsValid decides whether
 * the collected bytes form the whole file.
 */
using System.Collections.Generic;
using System.Linq;
using UI.Core.Communication.Commands.AdvancedCommands;

namespace UI.Core.Communication.Models.FileManagement
{
    // A file being downloaded: valid once chunks 1..ExpectedChunkCount are all there and the joined bytes have the announced size and CRC-16 (AdvancedCommand.Crc16).
    public sealed class DownloadItem
    {
        /// <summary>
        /// Sorted keys make FileBytes independent of arrival order: chunks added as 2 then 1 still
        /// join as 1 then 2.
        /// </summary>
        private readonly SortedDictionary<uint, byte[]> _chunks = new SortedDictionary<uint, byte[]>();
        private readonly uint _fileSize;
        private readonly ushort _crc;

        public DownloadItem(uint fileSize, uint expectedChunkCount, ushort crc)
        {
            _fileSize = fileSize;
            _crc = crc;
            ExpectedChunkCount = expectedChunkCount;
        }

        public uint ExpectedChunkCount { get; }

        public byte[] FileBytes => _chunks.Values.SelectMany(b => b).ToArray();

        /// <summary>
        /// Keys are unique, so a count equal to ExpectedChunkCount with every key in
        /// 1..ExpectedChunkCount means each number appears exactly once; with 3 expected, keys 1,
        /// 2, 4 fail. FileBytes builds a new array on every read, including the one made here for
        /// the size and CRC check.
        /// </summary>
        public bool IsValid =>
            _chunks.Count == ExpectedChunkCount && _chunks.Keys.All(n => n >= 1 && n <= ExpectedChunkCount) &&
            FileBytes is var bytes && bytes.Length == _fileSize && AdvancedCommand.Crc16(bytes, 0, bytes.Length) == _crc;

        public void AddChunk(DownloadChunk chunk) => _chunks[chunk.Number] = chunk.Data;
    }
}
