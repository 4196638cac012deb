/*
 * Tests the view-model base classes through Vm, which writes each PropertyChanged name and command
 * refresh into Log so the tests can compare exact sequences. UpdateState refreshes commands first.
 * It then notifies properties whose value changed and properties marked to notify always, and ends
 * with an empty name. Further tests cover submodels updated with their parent, suspension through
 * SuspendUpdates and BeginInit, an update requested during an update, and ObservableProperty with
 * its selectable wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;
using Xunit;

public class ViewModelTests
{
    class Vm : CommandViewModel
    {
        public int N, M;
        public readonly List<string> Log = new List<string>();
        private Vm _child;

        public Vm(bool registerAlways = false)
        {
            // Registered is tracked through an expression rather than an attribute. The flag makes
            // it notify on every update, like Always.
            RegisterProperty<Vm, int>(x => x.Registered, registerAlways);
            Command = new HardCommand(() => { }, () => true);
            PropertyChanged += (o, e) => Log.Add(e.PropertyName);
            Command.CanExecuteChanged += (o, e) => Log.Add("can");
        }

        [NotifyPropertyChanged] public int Attributed => N;
        [NotifyPropertyChanged(true)] public int Always => 0;
        public int Registered => M;
        public HardCommand Command { get; }
        public HardCommand Plain { get; } = new HardCommand(() => { });
        public Vm Child { get => _child; set => SetSubmodel(ref _child, value); }

        public void Register(Expression<Func<Vm, int>> e) => RegisterProperty(e);
        public void Sub(Expression<Func<object>> e) => RegisterSubModel(e);
    }

    [Fact]
    public void UpdateStateNotifiesChangedPropertiesAndRefreshesCommands()
    {
        var vm = new Vm();
        vm.UpdateState();
        // On the first update every tracked property counts as changed. The command's can entry
        // comes before any property and the empty name comes last.
        Assert.Equal(new[] { "can", "Attributed", "Always", "Registered", "" }, vm.Log);
        vm.Log.Clear();
        vm.UpdateState();
        // With nothing changed, only Always (marked true) and the empty name remain.
        Assert.Equal(new[] { "can", "Always", "" }, vm.Log);
        vm.Log.Clear();
        vm.N = 1;
        vm.M = 2;
        // Once N and M have changed, Update gives the same sequence as the first UpdateState.
        vm.Update();
        Assert.Equal(new[] { "can", "Attributed", "Always", "Registered", "" }, vm.Log);
    }

    [Fact]
    public void RegisteredPropertyRulesAndErrors()
    {
        // RaiseEmptyPropertyChanged false drops the trailing empty name, and registerAlways makes
        // Registered report on every update.
        var vm = new Vm(registerAlways: true) { RaiseEmptyPropertyChanged = false };
        vm.UpdateState();
        vm.Log.Clear();
        vm.UpdateState();
        Assert.Equal(new[] { "can", "Always", "Registered" }, vm.Log);
        // Registration accepts only a plain member access. An arithmetic expression, or a submodel
        // expression that creates a new object, throws ArgumentException.
        Assert.Throws<ArgumentException>(() => vm.Register(x => x.N + 1));
        Assert.Throws<ArgumentException>(() => vm.Sub(() => new object()));
    }

    [Fact]
    public void SubModelsUpdateWithParentAndTriggerIt()
    {
        var parent = new Vm();
        var child = new Vm();
        parent.Child = child;
        int parentStates = 0, childStates = 0;
        parent.StateChanged += (o, e) => parentStates++;
        child.StateChanged += (o, e) => childStates++;
        parent.UpdateState();
        child.N = 5;
        child.Log.Clear();
        // The parent's update reaches the child linked through SetSubmodel, which reports its
        // changed Attributed.
        parent.UpdateState();
        Assert.Contains("Attributed", child.Log);
        Assert.Equal(2, childStates);
        // Each of the two parent updates also updated the child, which gives two child
        // StateChanged events. The child's own update then raises the parent's, for three in all.
        child.UpdateState();
        Assert.Equal(3, parentStates);
        // Setting Child to null unlinks it, so later child updates no longer reach the parent.
        parent.Child = null;
        child.UpdateState();
        Assert.Equal(3, parentStates);
    }

    [Fact]
    public void SuspendedUpdatesRunOnLastResume()
    {
        var vm = new Vm();
        var updates = 0;
        vm.Updating += (o, e) => updates++;
        // Suspensions nest. An update requested while SuspendUpdates or BeginInit holds is
        // deferred, and a single update runs when the last of them ends, here at EndInit.
        vm.SuspendUpdates();
        vm.BeginInit();
        vm.UpdateState();
        vm.ResumeUpdates();
        Assert.Equal(0, updates);
        vm.EndInit();
        Assert.Equal(1, updates);
        vm.SuspendUpdates();
        // With false, resuming runs no update.
        vm.ResumeUpdates(false);
        Assert.Equal(1, updates);
    }

    [Fact]
    public void UpdateRequestedDuringUpdateRunsOneMorePassOnly()
    {
        var vm = new Vm();
        var updates = 0;
        vm.Updating += (o, e) => updates++;
        // The handler asks for another update while one is running. That request queues a single
        // extra pass, and the request raised from that pass adds none, which gives two updates.
        vm.StateChanged += (o, e) => vm.UpdateState();
        vm.UpdateState();
        Assert.Equal(2, updates);
        Assert.False(vm.IsUpdating);
    }

    [Fact]
    public void ObservableAndSelectableNotifyOnlyOnChange()
    {
        var inner = new ObservableProperty<int>(1);
        var selectable = new SelectableOfNotifyPropertyChanged<ObservableProperty<int>>(inner);
        var log = new List<string>();
        inner.PropertyChanged += (o, e) => log.Add("inner " + e.PropertyName);
        selectable.PropertyChanged += (o, e) => log.Add(e.PropertyName);
        inner.Value = 1;
        inner.Value = 2;
        selectable.IsSelected = true;
        selectable.IsSelected = true;
        // The selectable wrapper subscribed to inner when it was constructed, so it sees the
        // change before the test's handler and reports it as an empty name. Setting an equal value
        // raises nothing, both for Value and for IsSelected.
        Assert.Equal(new[] { "", "inner Value", "IsSelected" }, log);
    }
}
