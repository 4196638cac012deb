/*
 * Keeps two BindingLists of different element types mirrored position by position, converting
 * items with caller-supplied activators in each direction. Start subscribes to both lists'
 * ListChanged events and rebuilds the target from the source. Each handler passes the change to
 * the shared Respond routine, with the roles of source and target swapped for the reverse
 * direction. The shared IsUpdating flag marks a sync in progress, so change events raised by
 * writing to the other list are ignored instead of being echoed back.
 */
using System;
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
	public class BindingListChangedEventArgs<T> : EventArgs
	{
		public BindingListChangedEventArgs(ListChangedType listChangedType, T item, int index)
		{
			ListChangedType = listChangedType;
			Item = item;
			Index = index;
		}

		/// <summary>
		/// Used for changes that concern no single item; Index is then -1.
		/// </summary>
		public BindingListChangedEventArgs(ListChangedType listChangedType)
		{
			ListChangedType = listChangedType;
			Index = -1;
		}

		public ListChangedType ListChangedType { get; }

		public T Item { get; }

		public int Index { get; }
	}

	public class TwoWayBindingListSynchronizationManager<T1, T2>
	{
		private readonly BindingList<T1> _source;
		private readonly Func<T2, T1> _sourceActivator;
		private readonly Func<int, T1> _sourceUpdater;
		private readonly BindingList<T2> _target;
		private readonly Func<T1, T2> _targetActivator;
		private readonly Func<int, T2> _targetUpdater;

		public TwoWayBindingListSynchronizationManager(BindingList<T1> source, BindingList<T2> target, Func<T1, T2> targetActivator, Func<T2, T1> sourceActivator,
			Func<int, T2> targetUpdater = null, Func<int, T1> sourceUpdater = null)
		{
			_source = source;
			_target = target;
			_targetActivator = targetActivator;
			_targetUpdater = targetUpdater;
			_sourceActivator = sourceActivator;
			_sourceUpdater = sourceUpdater;
		}

		public bool IsRunning { get; private set; }

		public bool IsUpdating { get; private set; }

		public void Start()
		{
			if (IsRunning)
				return;

			IsRunning = true;
			_source.ListChanged += SourceListChanged;
			_target.ListChanged += TargetListChanged;
			ResetTarget();
		}

		public void Stop()
		{
			if (!IsRunning)
				return;

			IsRunning = false;
			_source.ListChanged -= SourceListChanged;
			_target.ListChanged -= TargetListChanged;
		}

		/// <summary>
		/// Rebuilds the target from every source item in order. While IsUpdating is set,
		/// TargetListChanged ignores any events this raises, so nothing flows back into the source.
		/// </summary>
		public void ResetTarget()
		{
			if (IsUpdating)
				throw new InvalidOperationException();

			IsUpdating = true;

			try
			{
				using (_target.SuspendListChangedEvents(true))
				{
					_target.Clear();
					foreach (var sourceItem in _source)
					{
						var targetItem = _targetActivator(sourceItem);
						_target.Add(targetItem);
					}
				}
			}
			finally
			{
				IsUpdating = false;
			}
		}

		/// <summary>
		/// Applies one change to the other list at the same index. This keeps the two lists aligned
		/// only if they start aligned, which Start ensures by calling ResetTarget.
		/// </summary>
		private void Respond<TS, TT>(ListChangedEventArgs e, BindingList<TS> sourceList, BindingList<TT> targetList, Func<TS, TT> activator, Func<int, TT> updater)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.Reset:
					targetList.Clear();
					foreach (var sourceItem in sourceList)
					{
						var targetItem = activator(sourceItem);
						targetList.Add(targetItem);
					}

					break;

				case ListChangedType.ItemAdded:
					// When ItemAdded fires, the new item is already in the source list, so it is
					// read at NewIndex and inserted at that same position in the target.
					var newItem = activator(sourceList[e.NewIndex]);

					targetList.Insert(e.NewIndex, newItem);
					break;

				case ListChangedType.ItemDeleted:
					targetList.RemoveAt(e.NewIndex);
					break;

				case ListChangedType.ItemChanged:
					// Without an updater, the existing target item is stored back at its own
					// index, and nothing is converted.
					var updatedItem = updater != null ? updater(e.NewIndex) : targetList[e.NewIndex];

					targetList[e.NewIndex] = updatedItem;
					break;

				case ListChangedType.ItemMoved:
					// For a move from 0 to 2 in a three-item list, the target item at 0 is
					// removed, which shifts the others left, and is then inserted at 2. With an
					// updater, the item is built from the new index instead.
					var movedItem = updater != null ? updater(e.NewIndex) : targetList[e.OldIndex];

					targetList.RemoveAt(e.OldIndex);

					targetList.Insert(e.NewIndex, movedItem);
					break;
			}
		}

		private void SourceListChanged(object sender, ListChangedEventArgs e)
		{
			// A change caused by this manager's own write to the other list arrives here while
			// IsUpdating is true and is dropped.
			if (IsUpdating)
				return;

			try
			{
				IsUpdating = true;

				this.Respond(e, _source, _target, _targetActivator, _targetUpdater);
			}
			finally
			{
				IsUpdating = false;
			}
		}

		private void TargetListChanged(object sender, ListChangedEventArgs e)
		{
			if (IsUpdating)
				return;

			try
			{
				IsUpdating = true;

				this.Respond(e, _target, _source, _sourceActivator, _sourceUpdater);
			}
			finally
			{
				IsUpdating = false;
			}
		}
	}
}
