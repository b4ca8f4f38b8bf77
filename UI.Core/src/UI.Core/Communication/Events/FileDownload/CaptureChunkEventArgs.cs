/*
 * Event data with two immutable integers, Current and Total, set once by the constructor for
 * handlers to read.
 */
using System;

namespace UI.Core.Communication.Events.FileDownload
{
    public sealed class CaptureChunkEventArgs : EventArgs
    {
        public CaptureChunkEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; }

        public int Total { get; }
    }
}
