/*
 * Event data sent before a close: the sender fixes IsAccepted, and any handler may set Cancel for
 * the sender to read.
 */
using System;

namespace Garvanex.Infrastructure.Bindings
{
    public class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs(bool isAccepted)
        {
            IsAccepted = isAccepted;
        }

        public bool Cancel { get; set; }

        public bool IsAccepted { get; private set; }
    }
}
