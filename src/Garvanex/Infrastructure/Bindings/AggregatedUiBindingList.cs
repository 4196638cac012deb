/*
 * Flattens the child lists of every item in Source into one list, keeping the order of the parents
 * and then of each child list. _sources runs parallel to Source, so a Source index also finds its
 * child list. _localCopies holds each child list's items as they were last seen. Source events add
 * or remove whole child lists. Child events insert or remove single items at positions worked out
 * from neighbouring items already in this list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Garvanex.Infrastructure.Bindings
{
	public class AggregatedUiBindingList<TSource, T> : UiBindingList<T>
	{
		private readonly Func<TSource, UiBindingList<T>> _bindingListAccessor;
		/// <summary>
		/// A deleted child is already gone from its list when ItemDeleted arrives, so the item to
		/// remove is read from this copy by the same index.
		/// </summary>
		private readonly IDictionary<BindingList<T>, List<T>> _localCopies = new Dictionary<BindingList<T>, List<T>>();
		private readonly IList<UiBindingList<T>> _sources = new List<UiBindingList<T>>();

		public AggregatedUiBindingList(UiBindingList<TSource> source, Func<TSource, UiBindingList<T>> bindingListAccessor)
		{
			Source = source;
			_bindingListAccessor = bindingListAccessor;
			Source.InternalListChanged += Source_ListChanged;

			Populate();
		}

		public UiBindingList<TSource> Source { get; private set; }

		private void Source_ListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.Reset:
					Clear();

					Populate();
					return;

				case ListChangedType.ItemAdded:
					// e.NewIndex is the new parent's position in Source, and the same index is
					// used in _sources to keep the two lists aligned.
					var newSource = _bindingListAccessor(Source[e.NewIndex]);

					newSource.InternalListChanged += Children_ListChanged;
					_sources.Insert(e.NewIndex, newSource);

					var newLocalCopy = new List<T>();

					_localCopies.Add(newSource, newLocalCopy);

					InsertAllChildren(newSource, newLocalCopy);
					return;

				case ListChangedType.ItemDeleted:
					var deleteSource = _sources[e.NewIndex];

					deleteSource.InternalListChanged -= Children_ListChanged;

					RemoveAllChildren(_localCopies[deleteSource]);

					_sources.RemoveAt(e.NewIndex);
					_localCopies.Remove(deleteSource);

					return;
			}
		}

		/// <summary>
		/// Reset relies on this to unhook every child list before Populate hooks them again, which
		/// avoids double subscriptions.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (var source in _sources)
			{
				source.InternalListChanged -= Children_ListChanged;
			}

			_sources.Clear();
			_localCopies.Clear();

			base.ClearItems();
		}

		private void Populate()
		{
			foreach (var child in Source)
			{
				var childSource = _bindingListAccessor(child);

				childSource.InternalListChanged += Children_ListChanged;
				_sources.Add(childSource);

				var localCopy = new List<T>();

				_localCopies.Add(childSource, localCopy);

				InsertAllChildren(childSource, localCopy);
			}
		}

		private void Children_ListChanged(object sender, ListChangedEventArgs e)
		{
			var localBindingList = (UiBindingList<T>)sender;

			var localList = _localCopies[localBindingList];

			switch (e.ListChangedType)
			{
				case ListChangedType.Reset:
					RemoveAllChildren(localList);
					InsertAllChildren(localBindingList, localList);
					break;

				case ListChangedType.ItemAdded:
					InsertChild(localBindingList, localList, e.NewIndex);
					break;

				case ListChangedType.ItemDeleted:
					RemoveChild(localList, e.NewIndex);
					break;
			}
		}

		private void RemoveAllChildren(List<T> target)
		{
			foreach (var child in target)
			{
				// Items are removed by value, so the aggregate's own positions never need to be
				// tracked.
				Remove(child);
			}

			target.Clear();
		}

		private void InsertAllChildren(UiBindingList<T> source, List<T> target)
		{
			// For example, with child lists A=[a1], B=[] and C=[c1], filling B inserts before c1,
			// at index 1.
			var index = FindInsertIndex(source);

			for (var i = 0; i < source.Count; i++)
			{
				var child = source[i];
				target.Insert(i, child);
				Insert(index++, child);
			}
		}

		private void InsertChild(UiBindingList<T> source, List<T> target, int index)
		{
			var child = source[index];

			target.Insert(index, child);

			var theoreticalIndex = FindInsertIndex(source, index);

			Insert(theoreticalIndex, child);
		}

		private void RemoveChild(List<T> target, int index)
		{
			var child = target[index];

			Remove(child);

			target.RemoveAt(index);
		}

		/// <summary>
		/// A new child that is not last goes just before its next sibling in the aggregate. For
		/// source [x,y,z] with y added at 1, it goes at IndexOf(z). A child added last falls back
		/// to the first later non-empty list.
		/// </summary>
		private int FindInsertIndex(UiBindingList<T> source, int index)
		{
			if (index != source.Count - 1)
			{
				var nextSiblingChild = source[index + 1];

				return IndexOf(nextSiblingChild);
			}
			else
			{
				return FindInsertIndex(source);
			}
		}

		private int FindInsertIndex(UiBindingList<T> source)
		{
			var indexOfSource = _sources.IndexOf(source);

			for (var i = indexOfSource + 1; i < _sources.Count; i++)
			{
				var nextSibling = _sources[i];

				var nextChild = nextSibling.FirstOrDefault();

				// Empty later lists give no position, so the search moves on. When every later
				// list is empty, the item goes at the end (Count).
				if (nextChild is null)
					continue;

				return IndexOf(nextChild);
			}

			return Count;
		}
	}
}
