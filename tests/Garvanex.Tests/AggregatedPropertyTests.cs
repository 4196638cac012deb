/*
 * Tests the aggregated property bindings, which read one property of several objects through a
 * property wrapper. Equal values give a common value; differing values give the default and clear
 * IsValue. Setting Value marks the property changed and raises PropertyChanged; Save writes the
 * value back to a target, and Reset returns to the read value. The tests also cover the hooks that
 * alter IsChanged or Save, and the image and text that follow the value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvanex.Infrastructure.Bindings.AggregatedProperties;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class AggregatedPropertyTests
{
    class Item
    {
        public int Count { get; set; }
        public string Name { get; set; }
    }

    static readonly IPropertyWrapper CountWrapper = new PropertyWrapper<Item, int>(x => x.Count);

    static object[] Items(params int[] counts) => counts.Select(c => (object)new Item { Count = c }).ToArray();

    [Fact]
    public void BulkEditReadsEditsResetsAndSaves()
    {
        var p = new SimpleAggregatedProperty<int>(CountWrapper);
        var target = new Item { Count = 5 };
        p.Read(new object[] { target, new Item { Count = 5 } });
        Assert.True(p.IsValue);
        Assert.Equal(5, p.Value);
        Assert.False(p.IsChanged);
        var log = new List<string>();
        p.PropertyChanged += (o, e) => log.Add(e.PropertyName);
        p.Value = 7;
        Assert.True(p.IsChanged);
        Assert.Equal(new[] { "Value", "IsChanged" }, log);
        Assert.True(p.Save(target));
        Assert.Equal(7, target.Count);
        p.Reset();
        Assert.Equal(5, p.Value);
        Assert.False(p.IsChanged);
        p.Value = 5;
        Assert.False(p.IsChanged);
    }

    /// <summary>
    /// {3,3} gives the common value 3. {3,4} disagrees, so IsValue is false and Value is the
    /// default -1. No items gives IsValue true with -1. Assigning Value always sets IsValue, but it
    /// counts as a change only where no common value had been read.
    /// </summary>
    [Theory]
    [InlineData(new[] { 3, 3 }, true, 3)]
    [InlineData(new[] { 3, 4 }, false, -1)]
    [InlineData(new int[0], true, -1)]
    public void ReadTakesTheCommonValueOrNone(int[] counts, bool isValue, int value)
    {
        var p = new SimpleAggregatedProperty<int>(CountWrapper, -1);
        p.Read(Items(counts));
        Assert.Equal(isValue, p.IsValue);
        Assert.Equal(value, p.Value);
        Assert.False(p.IsChanged);
        p.Value = p.Value;
        Assert.True(p.IsValue);
        Assert.Equal(!isValue, p.IsChanged);
    }

    [Fact]
    public void DefaultPropertyIgnoresTheObjectsAndNullGivesDefault()
    {
        // The default property shows its default of -1 whatever the objects hold.
        var d = new DefaultAggregatedProperty<int>(CountWrapper, -1);
        d.Read(Items(3, 3));
        Assert.Equal(-1, d.Value);
        Assert.True(d.IsValue);
        // Before any Read, IsValue is false. Assigning null gives the default "none", and this
        // counts as a change from the read "x".
        var s = new SimpleProperty<string>(new PropertyWrapper<Item, string>(x => x.Name), "none");
        Assert.False(s.IsValue);
        s.Read(new Item { Name = "x" });
        s.Value = null;
        Assert.Equal("none", s.Value);
        Assert.True(s.IsChanged);
    }

    [Fact]
    public void SaveHonoursBeforeSaveAndIsChangedCallback()
    {
        var p = new SimpleProperty<int>(CountWrapper);
        var item = new Item { Count = 1 };
        p.Read(item);
        // Inverts the computed IsChanged, so a real edit from 1 to 2 reports false.
        p.GetIsChangedCallback += (o, e) => e.IsChanged = !e.IsChanged;
        p.Value = 2;
        Assert.False(p.IsChanged);
        // The cancelled save returns false and leaves item.Count at 1. Saving to a null target
        // also returns false.
        p.BeforeSave += (o, e) => e.Cancel = Equals(e.Value, 2);
        Assert.False(p.Save(item));
        Assert.Equal(1, item.Count);
        Assert.False(p.Save(null));
        // Handlers run in order of subscription: the first does not cancel for 3, then the second
        // turns 3 into 30 before it is written.
        p.BeforeSave += (o, e) => e.Value = (int)e.Value * 10;
        p.Value = 3;
        Assert.True(p.Save(item));
        Assert.Equal(30, item.Count);
    }

    [Fact]
    public void ImageTextFollowsValueOrShowsNotValue()
    {
        var images = new Dictionary<int, Image> { [1] = new Bitmap(1, 1), [2] = new Bitmap(1, 1) };
        var mixed = new Bitmap(1, 1);
        var p = new ImageTextAggregatedProperty<int>(CountWrapper, v => "n" + v, v => images[v])
        {
            NotValueText = "mixed", NotValueImage = mixed
        };
        p.Read(Items(1, 1));
        Assert.Equal("n1", p.Text);
        Assert.Same(images[1], p.Image);
        p.Read(Items(1, 2));
        Assert.Equal("mixed", p.Text);
        Assert.Same(mixed, p.Image);
        var log = new List<string>();
        p.PropertyChanged += (o, e) => log.Add(e.PropertyName);
        p.Value = 2;
        Assert.Equal("n2", p.Text);
        Assert.Same(images[2], p.Image);
        // Text and Image are announced after Value and IsChanged.
        Assert.Equal(new[] { "Value", "IsChanged", "Text", "Image" }, log);
    }
}
