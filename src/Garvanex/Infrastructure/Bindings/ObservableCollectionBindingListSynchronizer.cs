using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Garvanex.Infrastructure.Annotations;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings
{
    public partial class ObservableCollectionBindingListSynchronizer<T1, T2> : IDisposable where T2 : T1
    {
        private readonly ObservableCollection<T1> _collection;
        private readonly BindingList<T2> _list;

        private readonly SimpleMonitor _monitor = new SimpleMonitor();

        public ObservableCollectionBindingListSynchronizer([NotNull] ObservableCollection<T1> collection, [NotNull] BindingList<T2> list)
        {
            _collection = collection;
            _list = list;
        }

        public bool IsRunning { [UsedImplicitly]
        get; private set; }
        private void list_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (_monitor.IsBusy) { return; }
            using (_monitor.Use())
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.Reset:
                        // Note: This is an optimization
                        // We assume that handling the Reset event is used to filter list items, so lets see
                        // if we need to gradually add/remove items instead of performing all operations at once

                        // first, remove items from the collection
                        foreach (var itemToRemove in _collection.Where(item => !_list.Contains((T2)(object)item)).ToList())
                            _collection.Remove(itemToRemove);

                        // then, add missing items from the list, and move existing to correct indexes
                        // Note: This is done incrementally thus we need to know if we've found the right item or not
                        for (var i = 0; i < _list.Count; i++)
                        {
                            var item = _list[i];

                            var idx = _collection.IndexOf(item);

                            if (idx < 0)
                                _collection.Insert(i, item);

                            // move into the right gap if needed
                            // Note: Item is removed from the collection at the old index, not inserted before
                            // the right index that would be current index - 1
                            else if (idx != i)
                                _collection.Move(idx, i);
                        }
                        break;

                    case ListChangedType.ItemAdded:
                        _collection.Insert(e.NewIndex, _list[e.NewIndex]);
                        break;

                    case ListChangedType.ItemDeleted:
                        _collection.RemoveAt(e.NewIndex);
                        break;

                    case ListChangedType.ItemChanged:
                        _collection[e.NewIndex] = _list[e.NewIndex];
                        break;
                }
            }
        }

        private void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_monitor.IsBusy) { return; }
            using (_monitor.Use())
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        var newIndex = e.NewStartingIndex;
                        foreach (T1 item in e.NewItems)
                            _list.Insert(newIndex++, (T2)(object)item);
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        var oldIndex = e.OldStartingIndex;
                        foreach (T1 item in e.OldItems)
                            _list.RemoveAt(oldIndex);
                        break;

                    case NotifyCollectionChangedAction.Move:
                        _list.RemoveAt(e.OldStartingIndex);
                        _list.Insert(e.NewStartingIndex, (T2)(object)e.NewItems[0]);
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        _list[e.NewStartingIndex] = (T2)(object)e.NewItems[0];
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        // first remove items from the list
                        foreach (var itemToRemove in _list.Where(item => !_collection.Contains(item)).ToList())
                            _list.Remove(itemToRemove);

                        // then, add missing items from the list, and move existing to correct indexes
                        // Note: This is done incrementally thus we need to know if we've found the right item or not
                        for (var i = 0; i < _collection.Count; i++)
                        {
                            var item = _collection[i];

                            var idx = _list.IndexOf((T2)(object)item);

                            // insert missing items
                            if (idx < 0)
                                _list.Insert(i, (T2)(object)item);

                            // move into the right gap if needed
                            // Note: Item is removed from the list at the old index, not inserted before
                            // the right index that would be current index - 1
                            else if (idx != i)
                            {
                                _list.RemoveAt(idx);
                                _list.Insert(i, (T2)(object)item);
                            }
                        }
                        break;
                }
            }
        }

        public void Dispose()
        {
            if (IsDisposed) { return; }
            Stop();
            IsDisposed = true;
        }

        public bool IsDisposed { [UsedImplicitly]
        get; private set; }
        private void CheckDisposed()
        {
            if (IsDisposed) { throw new InvalidOperationException("Object is disposed"); }
        }
    }
}
