/*
 * Tests the collection helpers. Merge keeps local edits against a refreshed list, and Compare
 * reports added, removed and changed items. Other tests cover unique name numbering, index
 * searches from either end, and small sequence and dictionary extensions. The observable
 * collections are checked for one Reset per bulk change or item-by-item removal, and the reference
 * comparers for ignoring value equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class CollectionTests
{
	// Equal by key (first letter); Data is the whole text, e.g. "b2" is version 2 of key "b".
	private class Item : IChangeable, IEquatable<Item>
	{
		public Item(string data, bool changed = false) { Data = data; IsChanged = changed; }
		public string Data { get; }
		public bool IsChanged { get; }
		public void ResetChanges() { } public void RevertChanges() { }
		public event EventHandler DetectingChanges { add { } remove { } }
		public bool Equals(Item other) => other?.Data[0] == Data[0];
		public override bool Equals(object obj) => Equals(obj as Item);
		public override int GetHashCode() => Data[0];
		public override string ToString() => Data;
	}

	/// <summary>
	/// Compares whole Data, so "b1" and "b2" differ here although Item.Equals treats them as equal.
	/// </summary>
	private class SameData : IEqualityComparer<Item>
	{
		public bool Equals(Item x, Item y) => x.Data == y.Data;
		public int GetHashCode(Item obj) => obj.Data.GetHashCode();
	}

	private static List<Item> L(string items) => items.Split(',').Select(s => new Item(s)).ToList();
	private static string S(IEnumerable<Item> items) => string.Join(",", items);

	[Fact]
	public void MergeKeepsLocalEditsOverAServerRefresh()
	{
		// The local edit b2 wins over b1, c1 removed locally stays removed, d1 added locally
		// stays, and e1, which is new in the third list, is added.
		CollectionHelpers.Merge(L("a1,b2,d1"), L("a1,b1,c1"), L("a1,b1,c1,e1"), EqualityComparer<Item>.Default, new SameData(), out var current, out var old);

		Assert.Equal("a1,e1,b2,d1", S(current));
		Assert.Equal("b1,c1,e1,a1", S(old));
	}

	[Fact]
	public void CompareReportsAddedRemovedAndChangedItems()
	{
		var old = L("a1,b1,c1");
		// b1 counts as updated because it reports IsChanged. a1 is removed and d1 is added, so
		// Compare returns false.
		var now = new List<Item> { new Item("b1", true), old[2], new Item("d1") };

		Assert.False(CollectionHelpers.Compare(old, now, out var added, out var removed, out var updated));
		Assert.Equal(new[] { "d1", "a1", "b1" }, new[] { S(added), S(removed), S(updated) });
		// Compare ignores order. ContainSameElements uses key equality, so other versions of the
		// same keys match.
		Assert.True(CollectionHelpers.Compare(old, L("c1,b1,a1")));
		Assert.True(CollectionHelpers.ContainSameElements(old, L("c9,a9,b9")));
	}

	[Fact]
	public void CheckUniquenessNumbersTheNameUntilItIsFree()
	{
		var strategy = new CollectionHelpers.DefaultNameStrategy();

		// "n" and "n_1" are taken, so numbering goes on to "n_2". A null list leaves the name
		// free.
		Assert.False(CollectionHelpers.CheckUniqueness(new[] { "n", "n_1" }, "n", strategy, out var next));
		Assert.Equal("n_2", next);
		Assert.True(CollectionHelpers.CheckUniqueness(null, "n", strategy, out next));
		Assert.Equal("n", next);
	}

	[Fact]
	public void IndexOfSearchesFromEitherEndAndChecksTheStart()
	{
		IEnumerable<int> items = new[] { 1, 2, 1, 2 };

		// The first 2 is at index 1 and the last at 3. Searching forward from index 2 finds 3 and
		// searching backward from 2 finds 1. A value that is never found gives -1.
		Assert.Equal(new[] { 1, 3, 3, 1, -1 }, new[] { items.IndexOfFirst(x => x == 2), items.IndexOfLast(x => x == 2),
			items.IndexOfFirst(2, x => x == 2), items.IndexOfLast(2, x => x == 2), items.IndexOfFirst(x => x == 5) });
		// A start outside 0..3 throws IndexOutOfRangeException.
		Assert.Throws<IndexOutOfRangeException>(() => items.IndexOfFirst(4, x => true));
		Assert.Throws<IndexOutOfRangeException>(() => items.IndexOfLast(-1, x => true));
	}

	[Fact]
	public void SmallSequenceHelpers()
	{
		Assert.Equal("v", new NameValueCollection { { "k", "v" } }.ToDictionary()["k"]);
		Assert.Empty(((int[])null).EmptyIfNull());
		// Only the listed values are removed, and duplicates of the others are kept. A null list
		// of values to remove throws.
		Assert.Equal(new[] { 1, 1, 3 }, new[] { 1, 2, 1, 3 }.ExceptFrom(new[] { 2 }, null));
		Assert.Throws<ArgumentNullException>(() => new int[0].ExceptFrom(null, null));
	}

	/// <summary>
	/// The default order a,b,c is kept, with the user's versions replacing the defaults and missing
	/// b1 added. x1, which has no default, is appended unless restrict is set. Of the duplicate
	/// keys a2 and a3, a2 is taken.
	/// </summary>
	[Theory]
	[InlineData("c2,a2,x1", false, "a2,b1,c2,x1")]
	[InlineData("c2,a2,x1", true, "a2,b1,c2")]
	[InlineData("a2,a3", false, "a2,b1,c1")]
	public void MergeHelperTakesDefaultOrderWithTheUsersItems(string user, bool restrict, string expected)
	{
		Assert.Equal(expected, S(MergeHelper.Merge(L(user), L("a1,b1,c1"), restrict)));
	}

	[Fact]
	public void DictionaryExtensionsAddLookUpAndNest()
	{
		var d = new Dictionary<string, int> { { "a", 1 } };
		// AddFrom keeps the existing "a" = 1 and adds "b". GetOrCreate calls the factory only for
		// a missing key.
		d.AddFrom(new Dictionary<string, int> { { "a", 9 }, { "b", 2 } });
		Assert.False(d.TryAdd("b", 9));
		Assert.Equal(3, d.GetOrCreate("c", () => 3));
		Assert.Equal(3, d.GetOrCreate("c", () => 9));
		Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { "a", "b", "c", "z" }.Select(k => d.GetValueOrDefault(k)));

		IDictionary<int, IDictionary<int, string>> nested = new Dictionary<int, IDictionary<int, string>>();
		// The factory is called only when the outer key is missing. The second call would throw if
		// it were called.
		nested.AddOrUpdate(1, 2, "x", () => new Dictionary<int, string>());
		nested.AddOrUpdate(1, 3, "y", () => throw new InvalidOperationException());
		Assert.True(nested.TryGetValue(1, 3, out var value) && value == "y");
		Assert.True(nested.Remove(1, 2));
		Assert.False(nested.TryGetValue(1, 2, out value) || nested.TryGetValue(5, 2, out value));
	}

	[Fact]
	public void ResetableCollectionRaisesOneResetPerBulkChange()
	{
		var c = new ResetableObservableCollection<int> { 1 };
		var events = new List<string>();
		c.CollectionChanged += (s, e) => events.Add(e.Action.ToString());

		// Reset replaces the contents and AddRange appends, each with a single Reset event.
		c.Reset(new[] { 2, 3 });
		c.AddRange(new[] { 4 });

		Assert.Equal(new[] { 2, 3, 4 }, c);
		Assert.Equal(new[] { "Reset", "Reset" }, events);
	}

	[Fact]
	public void NonResetableCollectionClearsItemByItemFromTheEnd()
	{
		var c = new NonResetableObservableCollection<int> { 1, 2 };
		var removed = new List<string>();
		c.CollectionChanged += (s, e) => removed.Add($"{e.Action}{e.OldItems[0]}@{e.OldStartingIndex}");

		// Items are removed one by one from the last index down.
		c.Clear();

		Assert.Empty(c);
		Assert.Equal(new[] { "Remove2@1", "Remove1@0" }, removed);
	}

	[Fact]
	public void ReferenceEqualityComparersIgnoreValueEquality()
	{
		// new string gives two distinct instances with equal values.
		string a = new string('a', 1), b = new string('a', 1);
		IEqualityComparer plain = new ReferenceEqualityComparer();

		Assert.True(plain.Equals(a, a));
		Assert.False(plain.Equals(a, b));
		Assert.Equal(2, new HashSet<string>(new[] { a, b, a }, new ReferenceEqualityComparer<string>()).Count);
	}
}
