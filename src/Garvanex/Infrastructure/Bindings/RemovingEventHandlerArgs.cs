/*
 * Event data giving the index of an item about to be removed, cancellable through the inherited
 * Cancel flag.
 */
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
    public class RemovingEventHandlerArgs : CancelEventArgs
    {
        public int Index { get; set; }
    }
}
