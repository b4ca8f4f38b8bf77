/*
 * Pairs a ReadRecordsState with an integer progress that defaults to 0 when omitted; both are
 * read-only after construction.
 */
using System;

namespace UI.Core.Communication.Events
{
    public sealed class ReadRecordsEventArgs : EventArgs
    {
        public ReadRecordsEventArgs(ReadRecordsState state, int progress = 0)
        {
            State = state;
            Progress = progress;
        }

        public ReadRecordsState State { get; }

        public int Progress { get; }
    }
}
