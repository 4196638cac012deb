/*
 * Tests the list synchronization helpers: managers that mirror a UiBindingList into another list
 * through a converter, a two-way manager, a list that flattens child lists, and a synchronizer
 * between an observable collection and a BindingList. Edit runs the same add, remove, replace and
 * move sequence on a source so each target can be compared. Record logs every ListChanged event as
 * its type, new index and old index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class ListSynchronizationTests
{
    static string Join(IEnumerable list) => string.Join(",", list.Cast<object>());

    static List<string> Record(IBindingList list)
    {
        var log = new List<string>();
        list.ListChanged += (o, e) => log.Add($"{e.ListChangedType} {e.NewIndex} {e.OldIndex}");
        return log;
    }

    // Edits 1,2,3 into 9,3,4 then moves 9 to the end; gives the target as it stood when the move was handled.
    static string Edit(UiBindingList<int> src, IEnumerable tgt)
    {
        string atMove = null;
        src.ListChanged += (o, e) => atMove = e.ListChangedType == ListChangedType.ItemMoved ? Join(tgt) : atMove;
        src.Add(4);
        src.RemoveAt(0);
        src[0] = 9;
        src.Move(0, 2);
        return atMove;
    }

    [Fact]
    public void TargetMirrorsSourceUntilStopped()
    {
        var src = new UiBindingList<int> { 1, 2, 3 };
        var tgt = new List<string>();
        // The first function converts an item, and the second builds the target item for the
        // source item at index i.
        var sync = src.CreateSynchronizationManager(tgt, x => "#" + x, i => "#" + src[i]);
        var events = new List<string>();
        sync.TargetListChanged += (o, e) => events.Add($"{e.ListChangedType} {e.Item} {e.Index}");
        sync.Start();
        // Start fills the target from the current source before it follows changes.
        Assert.Equal("#1,#2,#3", Join(tgt));
        Assert.Equal("#3,#4,#9", Edit(src, tgt));
        Assert.Equal("#3,#4,#9", Join(tgt));
        // Each step is reported with its converted item and index, and the sequence ends with a
        // Reset that carries no item and index -1.
        Assert.Equal(new[] { "ItemAdded #4 3", "ItemDeleted #1 0", "ItemChanged #9 0", "ItemMoved #9 2", "Reset  -1" }, events);
        sync.Stop();
        src.Add(5);
        // After Stop, the target no longer follows the source.
        Assert.Equal(3, tgt.Count);
    }

    [Fact]
    public void UntypedManagerMirrorsSource()
    {
        var src = new UiBindingList<int> { 1, 2, 3 };
        var tgt = new ArrayList();
        new BindingListSynchronizationManager(src, tgt, x => "#" + x, i => "#" + src[i]).Start();
        Assert.Equal("#3,#4,#9", Edit(src, tgt));
        Assert.Equal("#3,#4,#9", Join(tgt));
    }

    [Fact]
    public void TwoWayManagerMirrorsEitherSide()
    {
        var src = new UiBindingList<int> { 1, 2, 3 };
        var tgt = new UiBindingList<string>();
        // The two-way manager also takes a converter back to int and a function that rebuilds the
        // source item for a target index.
        var sync = new TwoWayBindingListSynchronizationManager<int, string>(src, tgt, x => "#" + x, s => int.Parse(s.Substring(1)),
            i => "#" + src[i], i => int.Parse(tgt[i].Substring(1)));
        sync.Start();
        Assert.Equal("#3,#4,#9", Edit(src, tgt));
        tgt.Add("#5");
        tgt.RemoveAt(0);
        tgt.Move(1, 0);
        // Target edits flow back: 3,4,9 gains 5, then loses 3, then 9 moves to the front, giving
        // 9,4,5.
        Assert.Equal("9,4,5", Join(src));
        sync.Stop();
        src.Add(1);
        Assert.Equal(3, tgt.Count);
    }

    [Fact]
    public void ManagersWithoutAnUpdaterMoveTheMovedItem()
    {
        var src = new UiBindingList<int> { 1, 2, 3 };
        var generic = new List<string>();
        var untyped = new ArrayList();
        var twoWay = new UiBindingList<string>();
        src.CreateSynchronizationManager(generic, x => "#" + x).Start();
        new BindingListSynchronizationManager(src, untyped, x => "#" + x).Start();
        new TwoWayBindingListSynchronizationManager<int, string>(src, twoWay, x => "#" + x, s => int.Parse(s.Substring(1))).Start();
        var atMove = new List<string>();
        src.ListChanged += (o, e) =>
        {
            if (e.ListChangedType == ListChangedType.ItemMoved)
                atMove.AddRange(new IEnumerable[] { generic, untyped, twoWay }.Select(Join));
        };
        src.Move(0, 2);
        // The managers subscribed before this handler, so at the move event each target already
        // shows 1 at the end.
        Assert.Equal(new[] { "#2,#3,#1", "#2,#3,#1", "#2,#3,#1" }, atMove);
    }

    [Fact]
    public void UiBindingListMovesAndBatchesEvents()
    {
        var list = new UiBindingList<int> { 1, 2, 3 };
        var log = Record(list);
        var inner = new List<string>();
        list.InternalListChanged += (o, e) => inner.Add($"{e.ListChangedType} {e.NewIndex}");
        // Moving the item at 0 to 2 raises one ItemMoved with new index 2 and old index 0.
        list.Move(0, 2);
        Assert.Equal("2,3,1", Join(list));
        // Index 3 is past the end of a 3-item list, so the move is refused.
        Assert.Throws<ArgumentException>(() => list.Move(0, 3));
        list.Reset(new[] { 5, 6 });
        list.AddRange(new[] { 7 });
        using (list.SuspendListChangedEvents(false))
        {
            list[0] = 8;
            list.RemoveAt(1);
        }
        Assert.Equal("8,7", Join(list));
        // Outside listeners see the move and then only Reset events, while InternalListChanged
        // still reports each single step, including those made while events were suspended.
        Assert.Equal(new[] { "ItemMoved 2 0", "Reset -1 -1", "Reset -1 -1", "Reset -1 -1", "Reset -1 -1" }, log);
        Assert.Equal(new[] { "Reset -1", "ItemAdded 0", "ItemAdded 1", "Reset -1", "ItemAdded 2", "Reset -1", "ItemChanged 0", "ItemDeleted 1" },
            inner.Skip(5));
    }

    [Fact]
    public void BindingListHelpersAddResetAndSuspend()
    {
        var list = new BindingList<int>();
        var log = Record(list);
        // On a plain BindingList, AddRange raises one ItemAdded per item, while Reset raises a
        // single Reset.
        list.AddRange(new[] { 1, 2 });
        list.Reset(new[] { 3 });
        using (list.SuspendListChangedEvents())
        {
            using (list.SuspendListChangedEvents())
                list.Add(4);
            // Ending the inner scope does not turn events back on while the outer scope is still
            // open.
            Assert.False(list.RaiseListChangedEvents);
            list.Add(5);
        }
        Assert.Equal("3,4,5", Join(list));
        // The whole nested suspension ends with a single Reset.
        Assert.Equal(new[] { "ItemAdded 0 -1", "ItemAdded 1 -1", "Reset -1 -1", "Reset -1 -1" }, log);
        // A null list gives a null scope instead of throwing.
        Assert.Null(((BindingList<int>)null).SuspendListChangedEvents());
    }

    class Group
    {
        public readonly UiBindingList<string> Items = new UiBindingList<string>();
        public Group(params string[] items) => Items.AddRange(items);
    }

    [Fact]
    public void AggregatedListFlattensChildListsInOrder()
    {
        Group a = new Group("a"), c = new Group("c");
        var groups = new UiBindingList<Group> { a, c };
        // The aggregated list follows both the outer list and each child list it currently
        // includes.
        var all = new AggregatedUiBindingList<Group, string>(groups, g => g.Items);
        Assert.Equal("a,c", Join(all));
        a.Items.Add("b");
        a.Items.Insert(0, "a0");
        groups.Insert(0, new Group("z"));
        // The inserted group's items come first, and an insert inside a child list appears at the
        // matching place.
        Assert.Equal("z,a0,a,b,c", Join(all));
        groups.Remove(a);
        a.Items.Add("q");
        c.Items.Reset(new[] { "x", "y" });
        // Once a is removed, its later changes do not show, and a child's Reset replaces only that
        // child's span.
        Assert.Equal("z,x,y", Join(all));
        groups.Reset(new[] { a });
        // Resetting the groups rebuilds from the new set, now including q, which was added while a
        // was out.
        Assert.Equal("a0,a,b,q", Join(all));
    }

    [Fact]
    public void CollectionAndListFollowEachOther()
    {
        var col = new ResetableObservableCollection<string> { "a", "b" };
        var list = new BindingList<string> { "a", "b" };
        // Changes on either side are copied to the other, including moves, replacements and
        // resets.
        var sync = new ObservableCollectionBindingListSynchronizer<string, string>(col, list);
        sync.Start();
        col.Add("c");
        col.RemoveAt(0);
        Assert.Equal("b,c", Join(list));
        col.Move(0, 1);
        col[1] = "d";
        Assert.Equal("c,d", Join(list));
        list.Insert(0, "x");
        list.RemoveAt(2);
        // Inserting x at 0 turns c,d into x,c,d, and removing index 2 drops d.
        Assert.Equal("x,c", Join(col));
        list[1] = "e";
        Assert.Equal("x,e", Join(col));
        list.Reset(new[] { "c", "y" });
        Assert.Equal("c,y", Join(col));
        col.Reset(new[] { "y", "z", "c" });
        Assert.Equal("y,z,c", Join(list));
        sync.Dispose();
        col.Add("w");
        Assert.Equal(3, list.Count);
        // Once disposed, the synchronizer stops copying and cannot be started again.
        Assert.Throws<InvalidOperationException>(() => sync.Start());
    }
}
