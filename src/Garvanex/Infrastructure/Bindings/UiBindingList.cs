/*
 * A BindingList that adds Move, AddRange and Reset and exposes a second event,
 * InternalListChanged. While RaiseListChangedEvents is false, the overridden item hooks report
 * each single edit on InternalListChanged. Whenever OnListChanged runs, the override forwards the
 * public event there as well. The bulk operations wrap their edits in
 * Helpers.SuspendListChangedEvents scopes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Bindings
{
    public partial interface IMovableList
    {
    }

    public class UiBindingList<T> : BindingList<T>, IMovableList
    {
        public UiBindingList()
        {
        }

        public UiBindingList(IList<T> list) : base(list)
        {
        }

        public void Move(int sourceIndex, int destinationIndex)
        {
            using (Helpers.SuspendListChangedEvents(this))
            {
                if (sourceIndex < 0 || sourceIndex >= Count)
                    throw new ArgumentException("index");

                if (destinationIndex < 0 || destinationIndex >= Count)
                    throw new ArgumentException("index1");

                if (sourceIndex == destinationIndex)
                    return;

                var item = this[sourceIndex];

                // The move is reported as one ItemMoved event below, with NewIndex set to
                // destinationIndex and OldIndex to sourceIndex, the order
                // BindingListSynchronizationManager replays. Example: moving 0 to 2 in [a,b,c]
                // gives [b,c,a].
                using (Helpers.SuspendListChangedEvents(this, false))
                {
                    RemoveAt(sourceIndex);
                    Insert(destinationIndex, item);
                }

                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, destinationIndex, sourceIndex));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            using (Helpers.SuspendListChangedEvents(this))
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Clear runs inside this scope, and AddRange opens its own nested scope for the adds.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            using (Helpers.SuspendListChangedEvents(this))
            {
                Clear();
                AddRange(items);
            }
        }

        /// <summary>
        /// While RaiseListChangedEvents is false, the base class raises nothing, so this hook
        /// reports the removal itself. When the flag is true, the base path through OnListChanged
        /// already forwards it, and reporting here too would duplicate it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            if (!RaiseListChangedEvents)
            {
                OnInternalListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            if (!RaiseListChangedEvents)
            {
                // A clear is reported as Reset with index -1.
                OnInternalListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            if (!RaiseListChangedEvents)
            {
                OnInternalListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
            }
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);

            if (!RaiseListChangedEvents)
            {
                OnInternalListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);

            // Every change that goes through OnListChanged, including the ItemMoved from Move,
            // also reaches InternalListChanged, so its listeners see everything ListChanged
            // listeners see.
            OnInternalListChanged(e);
        }

        public event EventHandler<ListChangedEventArgs> InternalListChanged;

        protected virtual void OnInternalListChanged(ListChangedEventArgs e)
        {
            InternalListChanged?.Invoke(this, e);
        }
    }
}
