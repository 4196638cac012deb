/*
 * Starting and stopping the synchronizer, and the monitor that keeps a change made by one side
 * from being copied back from the other.
 */
using System;

namespace Garvanex.Infrastructure.Bindings
{
    public partial class ObservableCollectionBindingListSynchronizer<T1, T2>
    {
        public void Start()
        {
            CheckDisposed();
            if (IsRunning) { return; }
            IsRunning = true;
            _collection.CollectionChanged += collection_CollectionChanged;
            _list.ListChanged += list_ListChanged;
        }

        public void Stop()
        {
            if (!IsRunning) { return; }
            IsRunning = false;
            _collection.CollectionChanged -= collection_CollectionChanged;
            _list.ListChanged -= list_ListChanged;
        }

        private sealed class SimpleMonitor : IDisposable
        {
            private int _busyCount;

            public bool IsBusy => _busyCount > 0;

            public IDisposable Use()
            {
                ++_busyCount;
                return this;
            }

            public void Dispose()
            {
                --_busyCount;
            }
        }
    }
}
