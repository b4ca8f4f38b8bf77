/*
 * Holds a root directory and the file names under it. The list reference is kept, not copied, so
 * later changes to it show through.
 */
using System.Collections.Generic;

namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class FileDumpStructure
    {
        public FileDumpStructure(string rootDirectory, List<string> fileNames)
        {
            RootDirectory = rootDirectory;
            FileNames = fileNames;
        }

        public string RootDirectory { get; }

        public List<string> FileNames { get; }
    }
}
