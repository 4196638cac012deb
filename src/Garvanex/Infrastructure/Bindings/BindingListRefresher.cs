/*
 * Mutes a BindingList's change events for the span of a using block. The constructor saves
 * RaiseListChangedEvents and turns it off; Dispose turns it back on only if it was on before, then
 * by default raises one reset.
 */
using System;
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
    public class BindingListRefresher<T> : IDisposable
    {
        private readonly BindingList<T> _bindingList;
        private readonly bool _raiseListChangedEvents;
        private readonly bool _reset;

        public BindingListRefresher(BindingList<T> bindingList, bool reset = true)
        {
            _bindingList = bindingList;
            _raiseListChangedEvents = _bindingList.RaiseListChangedEvents;
            _bindingList.RaiseListChangedEvents = false;
            _reset = reset;
        }

        public void Dispose()
        {
            if (_raiseListChangedEvents)
                _bindingList.RaiseListChangedEvents = true;

            // Inside an outer refresher the flag was already off, so the inner Dispose leaves it
            // off and raises no reset; only the outermost Dispose reloads bound views.
            if (_reset && _bindingList.RaiseListChangedEvents)
                _bindingList.ResetBindings();
        }
    }
}
