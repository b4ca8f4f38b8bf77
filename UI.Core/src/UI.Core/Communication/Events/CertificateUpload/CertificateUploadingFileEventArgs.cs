/*
 * Same shape as the other progress event data: two read-only integers, Current and Total, stored
 * unchanged when the event data is built.
 */
using System;

namespace UI.Core.Communication.Events.CertificateUpload
{
    public sealed class CertificateUploadingFileEventArgs : EventArgs
    {
        public CertificateUploadingFileEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; }

        public int Total { get; }
    }
}
