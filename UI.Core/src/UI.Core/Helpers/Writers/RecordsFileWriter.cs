using System.IO;

namespace UI.Core.Helpers.Writers
{
    public sealed class RecordsFileWriter
    {
        private readonly FileInfo _file;
        private readonly MemoryStream _data = new MemoryStream();
        private int _chunks;

        public RecordsFileWriter(FileInfo file)
        {
            _file = file;
        }

        // The first write is the IMEI header; returns the number of record chunks written after it.
        public int Write(byte[] bytes)
        {
            _data.Write(bytes, 0, bytes.Length);
            // Post-increment: the header write returns 0, and the nth record chunk returns n.
            return _chunks++;
        }

        /// <summary>
        /// Nothing reaches disk before Save, which rewrites the whole file from everything
        /// buffered.
        /// </summary>
        public void Save() => FileStore.Instance.Save(_file.FullName, _data.ToArray());
    }
}
