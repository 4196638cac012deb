/*
 * Event data reporting that a close happened and whether it was accepted; the flag is fixed when
 * the object is created.
 */
using System;

namespace Garvanex.Infrastructure.Bindings
{
    public class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(bool isAccepted)
        {
            IsAccepted = isAccepted;
        }

        public bool IsAccepted { get; private set; }
    }
}
