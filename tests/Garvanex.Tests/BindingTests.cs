/*
 * Tests the control bindings of one form. Two-way and one-way bindings between text boxes and a
 * Person view model, with format and parse functions, are checked, as are action bindings that run
 * when added and again on the changes they watch. Further tests cover bindings between notifying
 * objects that follow a property path, and how Unregister, Clear and disposing the form end
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garvanex.Infrastructure.Bindings;
using Xunit;

/// <summary>
/// The view model. Each setter goes through SetProperty of PropertyChangedNotifier, which the
/// bindings below react to.
/// </summary>
public class Person : PropertyChangedNotifier
{
    private string _name;
    private int _age;
    private Person _child;
    public string Name { get => _name; set => SetProperty(ref _name, value); }
    public int Age { get => _age; set => SetProperty(ref _age, value); }
    public Person Child { get => _child; set => SetProperty(ref _child, value); }
}

/// <summary>
/// Tests in one xUnit collection do not run in parallel, so the WinForms tests never run at the
/// same time.
/// </summary>
[Collection("WinForms")]
public class BindingTests : IDisposable
{
    private readonly Form _form = new Form();
    private readonly TextBox _box = new TextBox(), _box2 = new TextBox();
    private readonly Person _vm = new Person { Name = "a", Age = 1 };

    public BindingTests()
    {
        _form.Controls.AddRange(new Control[] { _box, _box2 });
        _form.Show();
    }

    public void Dispose() => _form.Dispose();

    /// <summary>
    /// The form's binding set, looked up from ControlBindingManager.Default by the form itself.
    /// </summary>
    private ControlBindings Bindings => ControlBindingManager.Default[_form];

    [Fact]
    public void ControlAndViewModelFollowEachOther()
    {
        // Mono's Binding follows NameChanged-style events only, so the view model side is re-read.
        var name = Bindings.AddBinding(_box, x => x.Text, _vm, x => x.Name);
        // The format and parse functions work as a pair: Age 1 shows as "#1", and text "#3" parses
        // back to 3.
        var age = Bindings.AddBinding(_box2, x => x.Text, _vm, x => x.Age, v => "#" + v, s => int.Parse(((string)s).TrimStart('#')));
        Assert.Equal("a", _box.Text);
        Assert.Equal("#1", _box2.Text);
        _vm.Name = "b";
        _vm.Age = 2;
        name.ReadValue();
        age.ReadValue();
        Assert.Equal("b", _box.Text);
        Assert.Equal("#2", _box2.Text);
        _box.Text = "c";
        _box2.Text = "#3";
        Assert.Equal("c", _vm.Name);
        Assert.Equal(3, _vm.Age);
    }

    [Fact]
    public void OneWayBindingLeavesViewModel()
    {
        var b = Bindings.AddOneWayBinding(_box, x => x.Text, _vm, x => x.Name, s => s + "!");
        _vm.Name = "b";
        b.ReadValue();
        Assert.Equal("b!", _box.Text);
        _box.Text = "c";
        Assert.Equal("b", _vm.Name);
    }

    [Fact]
    public void ActionBindingsRunAtOnceAndOnTheirChanges()
    {
        var calls = new List<string>();
        Bindings.AddActionBinding(_box, _vm, (c, m) => calls.Add("all"));
        Bindings.AddActionBinding(_box, _vm, x => x.Age, (c, m) => calls.Add("age" + m.Age));
        Bindings.AddActionPropertyBinding(_box, _vm, x => x.Name, (c, n) => calls.Add(n));
        _vm.Name = "b";
        _vm.Age = 2;
        // Each action binding runs once on being added ("all", "age1", "a"). Name = "b" then runs
        // the unfiltered binding and the Name binding, and Age = 2 runs the unfiltered binding and
        // the Age binding.
        Assert.Equal(new[] { "all", "age1", "a", "all", "b", "all", "age2" }, calls);
    }

    [Fact]
    public void NotifyPropertyChangedBindingFollowsPathBothWaysUntilDisposed()
    {
        var old = new Person { Name = "a" };
        var src = new Person { Child = old };
        var tgt = new ObservableProperty<string>();
        // The source value is taken along the path src.Child.Name. After Child is replaced,
        // changes to the old child are ignored. Writing "d!" stores "d" and the target re-reads
        // "d!". A null Child leaves the target as it was, and after Dispose neither side follows
        // the other.
        var b = Bindings.AddNotifyPropertyChangedBinding(tgt, x => x.Value, src, x => x.Child.Name, s => s + "!", t => t.TrimEnd('!'));
        Assert.Equal("a!", tgt.Value);
        src.Child = new Person { Name = "b" };
        Assert.Equal("b!", tgt.Value);
        old.Name = "x";
        Assert.Equal("b!", tgt.Value);
        src.Child.Name = "c";
        Assert.Equal("c!", tgt.Value);
        tgt.Value = "d!";
        Assert.Equal("d", src.Child.Name);
        Assert.Equal("d!", tgt.Value);
        src.Child = null;
        Assert.Equal("d!", tgt.Value);
        b.Dispose();
        src.Child = new Person { Name = "e" };
        Assert.Equal("d!", tgt.Value);
        tgt.Value = "f";
        Assert.Equal("e", src.Child.Name);
    }

    [Fact]
    public void UpdateModeNeverStopsOneDirection()
    {
        var src = new Person { Name = "a" };
        var oneWay = new ObservableProperty<string>();
        var toSource = new ObservableProperty<string>("t");
        Bindings.AddOneWayNotifyPropertyChangedBinding(oneWay, x => x.Value, src, x => x.Name);
        // With targetUpdateMode Never the target keeps "t" instead of taking the source value.
        // Changes still flow from this target to the source, which then updates the one-way
        // target.
        Bindings.AddNotifyPropertyChangedBinding(toSource, x => x.Value, src, x => x.Name, targetUpdateMode: ControlUpdateMode.Never);
        Assert.Equal("a", oneWay.Value);
        Assert.Equal("t", toSource.Value);
        oneWay.Value = "b";
        Assert.Equal("a", src.Name);
        toSource.Value = "c";
        Assert.Equal("c", src.Name);
        Assert.Equal("c", oneWay.Value);
        Assert.Equal("c", toSource.Value);
    }

    [Fact]
    public void UnregisterClearAndOwnerDisposalEndBindings()
    {
        var calls = 0;
        var bindings = Bindings;
        var first = bindings.AddActionBinding(_box, _vm, (c, m) => calls++);
        var second = bindings.AddBinding(_box, x => x.Text, _vm, x => x.Name);
        // Unregister disposes the binding and removes it from the set. Clear disposes the rest and
        // takes the bindings off the control.
        bindings.Unregister(first);
        Assert.True(first.IsDisposed);
        Assert.Equal(1, bindings.Count);
        bindings.Clear();
        Assert.True(second.IsDisposed);
        Assert.Empty(_box.DataBindings);
        _vm.Name = "b";
        Assert.Equal(1, calls);
        // This binding runs once on being added, which makes calls 2. Disposing the form then
        // disposes the set, so Name = "c" runs nothing more.
        bindings.AddActionBinding(_box, _vm, (c, m) => calls++);
        _form.Dispose();
        Assert.True(bindings.IsDisposed);
        Assert.Equal(0, bindings.Count);
        _vm.Name = "c";
        Assert.Equal(2, calls);
    }
}
