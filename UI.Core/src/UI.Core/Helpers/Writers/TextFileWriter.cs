/*
 * Collects text in memory and writes all of it to one file on Save, creating the folder if needed
 * and replacing any existing file.
 */
using System.IO;
using System.Text;

namespace UI.Core.Helpers.Writers
{
    public sealed class TextFileWriter
    {
        private readonly FileInfo _file;
        private readonly StringBuilder _text = new StringBuilder();

        public TextFileWriter(FileInfo file)
        {
            _file = file;
        }

        public void Write(string text) => _text.Append(text);

        public void Save()
        {
            _file.Directory?.Create();
            File.WriteAllText(_file.FullName, _text.ToString());
        }
    }
}
