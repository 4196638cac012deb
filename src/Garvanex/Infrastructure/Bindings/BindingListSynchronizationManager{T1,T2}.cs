/*
 * Mirrors a BindingList of T1 into a list of T2 and makes each target item from a source index
 * through the activator. Start subscribes to the source's ListChanged and rebuilds the target with
 * Reset. Stop unsubscribes and leaves the target as it is. Respond replays each source change at
 * the same index in the target, then raises TargetListChanged with the affected target item.
 * Because every edit is addressed by the source's indexes, the two lists must keep the same count
 * and order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
    /// <typeparam name="T1">Wrapped entity type.</typeparam>
    /// <typeparam name="T2">Entity type.</typeparam>
    public class BindingListSynchronizationManager<T1, T2>
    {
        /// <summary>
        /// Builds the target item for a source index; both constructors end up storing an
        /// index-based activator here.
        /// </summary>
        private readonly Func<int, T2> _activator;
        private readonly BindingList<T1> _source;
        /// <summary>
        /// When given, the updater supplies the replacement target item for ItemChanged and
        /// ItemMoved; without it the existing target item is kept.
        /// </summary>
        private readonly Func<int, T2> _updater;
        protected readonly IList<T2> _target;

        public BindingListSynchronizationManager(BindingList<T1> source, IList<T2> target, Func<T1, T2> activator, Func<int, T2> updater = null)
        {
            _source = source;
            _target = target;
            // Adapts an item-based activator by reading _source at the index when it is called, so
            // it sees the source as it is at that moment.
            _activator = x => activator(_source[x]);
            _updater = updater;
        }

        public BindingListSynchronizationManager(BindingList<T1> source, IList<T2> target, Func<int, T2> activator, Func<int, T2> updater = null)
        {
            _source = source;
            _target = target;
            _activator = activator;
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
            // Reset raises no TargetListChanged of its own: Start calls it silently, and Respond
            // reports the Reset after it.
            using (Helpers.SuspendListChangedEvents((_target as BindingList<T2>)))
            {
                _target.Clear();

                for (int i = 0; i < this._source.Count; i++)
                {
                    var newItem = this._activator(i);

                    _target.Add(newItem);
                }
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

            Reset();
        }

        /// <summary>
        /// Stops synchronization.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning) return;

            IsRunning = false;

            _source.ListChanged -= SourceListChanged;
        }

        public event EventHandler<BindingListChangedEventArgs<T2>> TargetListChanged;

        protected virtual void OnTargetListChanged(BindingListChangedEventArgs<T2> e)
        {
            TargetListChanged?.Invoke(this, e);
        }

        protected virtual void Respond(ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                    Reset();

                    OnTargetListChanged(new BindingListChangedEventArgs<T2>(ListChangedType.Reset));

                    break;

                case ListChangedType.ItemAdded:
                    T2 newItem = this._activator(e.NewIndex);

                    _target.Insert(e.NewIndex, newItem);

                    OnTargetListChanged(new BindingListChangedEventArgs<T2>(ListChangedType.ItemAdded, newItem, e.NewIndex));

                    break;

                case ListChangedType.ItemDeleted:
                    // The source item is already gone, so the removed item is read from the target
                    // at the same index before RemoveAt.
                    T2 deletedItem = _target[e.NewIndex];

                    _target.RemoveAt(e.NewIndex);

                    OnTargetListChanged(new BindingListChangedEventArgs<T2>(ListChangedType.ItemDeleted, deletedItem, e.NewIndex));

                    break;

                case ListChangedType.ItemChanged:
                    // Without an updater the same item is written back in place, which on a
                    // BindingList target still raises ItemChanged.
                    T2 updatedItem = _updater != null ? _updater(e.NewIndex) : _target[e.NewIndex];

                    _target[e.NewIndex] = updatedItem;

                    OnTargetListChanged(new BindingListChangedEventArgs<T2>(ListChangedType.ItemChanged, updatedItem, e.NewIndex));

                    break;

                case ListChangedType.ItemMoved:
                    T2 movedItem = _updater != null ? _updater(e.NewIndex) : _target[e.OldIndex];

                    // Example: target [x, y, z] with OldIndex 0 and NewIndex 2; removing gives [y,
                    // z], and inserting at 2 gives [y, z, x].
                    _target.RemoveAt(e.OldIndex);
                    _target.Insert(e.NewIndex, movedItem);

                    OnTargetListChanged(new BindingListChangedEventArgs<T2>(ListChangedType.ItemMoved, movedItem, e.NewIndex));
                    break;
            }
        }

        private void SourceListChanged(object sender, ListChangedEventArgs e)
        {
            Respond(e);
        }
    }
}
