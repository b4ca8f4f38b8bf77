/*
 * Event data that carries a transmission's state and progress value, both fixed at construction.
 */
using System;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication
{
    public sealed class TransmissionEventArgs : EventArgs
    {
        public TransmissionEventArgs(TransmissionState state, int progress)
        {
            State = state;
            Progress = progress;
        }

        public TransmissionState State { get; }

        public int Progress { get; }
    }
}
