/*
 * Event data naming an address, an update stage and a progress integer. Progress defaults to 0, so
 * an event raised without a progress value carries zero.
 */
using System;

namespace UI.Core.Communication.Events
{
    public sealed class FirmwareUpdatedEventArgs : EventArgs
    {
        public FirmwareUpdatedEventArgs(string address, FirmwareUpdateState state, int progress = 0)
        {
            Address = address;
            State = state;
            Progress = progress;
        }

        public string Address { get; }

        public FirmwareUpdateState State { get; }

        public int Progress { get; }
    }
}
