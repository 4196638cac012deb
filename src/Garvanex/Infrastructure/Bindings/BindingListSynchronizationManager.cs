/*
 * Mirrors an IBindingList source into a target IList and reports each mirrored change. Start
 * subscribes to the source's ListChanged event and rebuilds the target through Reset. After that,
 * Respond replays each add, delete, change, move or reset at the same index in the target and
 * raises TargetListChanged. An activator turns source items into target items, and an optional
 * updater, keyed by index, can supply changed or moved items. Stop only unsubscribes and leaves
 * the target as it is.
 */
using System;
using System.Collections;

namespace Garvanex.Infrastructure.Bindings
{
    using System.ComponentModel;

    public class BindingListSynchronizationManager
    {
        private readonly Func<object, object> _activator;
        private readonly IBindingList _source;
        /// <summary>
        /// Given a source index, returns the object to store for a changed or moved item; when
        /// null, the existing target object is reused.
        /// </summary>
        private readonly Func<int, object> _updater;
        protected readonly IList _target;

        public BindingListSynchronizationManager(IBindingList source, IList target, Func<object, object> activator = null, Func<int, object> updater = null)
        {
            _source = source;
            _target = target;
            _activator = activator ?? (x => x);
            _updater = updater;
        }

        /// <summary>
        /// Gets a value indicating whether synchronization manager is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Clears and maps all source items to target items.
        /// </summary>
        public void Reset()
        {
            _target.Clear();

            foreach (object item in _source)
            {
                object newItem = this._activator(item);

                _target.Add(newItem);
            }
        }

        /// <summary>
        /// Starts synchronization.
        /// </summary>
        public void Start()
        {
            if (IsRunning) return;

            IsRunning = true;

            _source.ListChanged += SourceListChanged;

            // IsRunning is set first, so a second Start returns early without adding a second
            // handler. Reset then copies the source in full, so the indexes in later events line
            // up with the target.
            Reset();
        }

        /// <summary>
        /// Stops synchronization.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning) return;

            IsRunning = false;

            // The target keeps its current contents; a later Start rebuilds it with Reset.
            _source.ListChanged -= SourceListChanged;
        }

        public event EventHandler<BindingListChangedEventArgs> TargetListChanged;

        protected virtual void OnTargetListChanged(BindingListChangedEventArgs e)
        {
            TargetListChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Relies on the target holding the same items in the same order as the source, because
        /// each index from the event is applied to the target directly. Change types not listed
        /// here, such as property descriptor changes, are ignored.
        /// </summary>
        protected virtual void Respond(ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                    Reset();

                    OnTargetListChanged(new BindingListChangedEventArgs(ListChangedType.Reset));

                    break;

                case ListChangedType.ItemAdded:
                    // The event carries only the position, so the new item is read from the source
                    // at NewIndex and inserted at that same position.
                    object newItem = this._activator(_source[e.NewIndex]);

                    _target.Insert(e.NewIndex, newItem);

                    OnTargetListChanged(new BindingListChangedEventArgs(ListChangedType.ItemAdded, newItem, e.NewIndex));

                    break;

                case ListChangedType.ItemDeleted:
                    // The source no longer holds the removed item, so it is taken from the target
                    // before removal; handlers still receive the object that left.
                    object deletedItem = _target[e.NewIndex];

                    _target.RemoveAt(e.NewIndex);

                    OnTargetListChanged(new BindingListChangedEventArgs(ListChangedType.ItemDeleted, deletedItem, e.NewIndex));

                    break;

                case ListChangedType.ItemChanged:
                    // For ItemChanged, the index is in NewIndex. Without an updater, the same
                    // target object is stored back, and handlers still learn which item changed.
                    object updatedItem = _updater != null ? _updater(e.NewIndex) : _target[e.NewIndex];

                    _target[e.NewIndex] = updatedItem;

                    OnTargetListChanged(new BindingListChangedEventArgs(ListChangedType.ItemChanged, updatedItem, e.NewIndex));

                    break;

                case ListChangedType.ItemMoved:
                    // With an updater, the item is built from the source at its new position;
                    // otherwise the target object at OldIndex is carried over. Example: in
                    // [a,b,c], OldIndex 0 and NewIndex 2 remove a to give [b,c], then insert it to
                    // give [b,c,a].
                    object movedItem = _updater != null ? _updater(e.NewIndex) : _target[e.OldIndex];

                    _target.RemoveAt(e.OldIndex);
                    _target.Insert(e.NewIndex, movedItem);

                    OnTargetListChanged(new BindingListChangedEventArgs(ListChangedType.ItemMoved, movedItem, e.NewIndex));
                    break;
            }
        }

        private void SourceListChanged(object sender, ListChangedEventArgs e)
        {
            Respond(e);
        }
    }
}
