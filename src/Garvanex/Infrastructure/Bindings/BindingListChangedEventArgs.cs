/*
 * Carries one change made to a synchronized target list: the kind of change, the affected item and
 * its position. The short constructor leaves Item null and sets Index to -1, for changes such as a
 * reset that have no single item.
 */
using System;
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
    public class BindingListChangedEventArgs : EventArgs
    {
        public BindingListChangedEventArgs(ListChangedType listChangedType, object item, int index)
        {
            ListChangedType = listChangedType;
            Item = item;
            Index = index;
        }

        public BindingListChangedEventArgs(ListChangedType listChangedType)
        {
            ListChangedType = listChangedType;
            Index = -1;
        }

        public ListChangedType ListChangedType { get; }

        public object Item { get; }

        public int Index { get; }
    }
}
