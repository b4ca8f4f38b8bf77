/*
 * Event data holding a single path string, stored as given and unchangeable afterwards.
 */
using System;

namespace UI.Core.Communication.Events.FileDownload
{
    public sealed class DeleteFileEventArgs : EventArgs
    {
        public DeleteFileEventArgs(string path) => Path = path;

        public string Path { get; }
    }
}
