/*
 * Bulk updates for an ObservableCollection: Reset replaces all items and AddRange appends many.
 * Both write to the inner Items list directly, then raise one Count change, one indexer change and
 * one Reset notification instead of one event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Garvanex.Infrastructure.Utililities
{
	public class ResetableObservableCollection<T> : ObservableCollection<T>
	{
		public void Reset(IEnumerable<T> items)
		{
			CheckReentrancy();
			Items.Clear();
			AddRangeInternal(items);
		}
		public void AddRange(IEnumerable<T> items)
		{
			CheckReentrancy();
			AddRangeInternal(items);
		}
		private void AddRangeInternal(IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				Items.Add(item);
			}

			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}
	}
}
