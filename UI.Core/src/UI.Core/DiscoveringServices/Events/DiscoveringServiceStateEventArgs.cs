/*
 * Run and Stop commands that start or stop the scan loops. The constructor is private, so the two
 * static properties are the only instances; each is created on first access and reused afterwards.
 */
using System;

namespace UI.Core.DiscoveringServices.Events
{
    public sealed class DiscoveringServiceStateEventArgs : EventArgs
    {
        private DiscoveringServiceStateEventArgs(DiscoveringServiceState state)
        {
            State = state;
        }

        private static DiscoveringServiceStateEventArgs _run;
        public static DiscoveringServiceStateEventArgs Run
        {
            get { return _run ?? (_run = new DiscoveringServiceStateEventArgs(DiscoveringServiceState.Run)); }
        }

        private static DiscoveringServiceStateEventArgs _stop;
        public static DiscoveringServiceStateEventArgs Stop
        {
            get { return _stop ?? (_stop = new DiscoveringServiceStateEventArgs(DiscoveringServiceState.Stop)); }
        }

        public DiscoveringServiceState State { get; }
    }
}
