/*
 * Checks how command bindings drive WinForms controls and ICommandBindable items: Visible and
 * Enabled follow the bound HardCommand, a click runs it only when CanExecute allows, and
 * CommandManager re-raises CanExecuteChanged for registered commands. Each test gets a shown form
 * holding a button. Commands built by Command() read the _can flag and count their runs in _runs,
 * so a test flips _can and then raises a change to see the control follow.
 */
using System;
using System.Windows.Forms;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Bindings.Commands;
using Xunit;

[Collection("WinForms")]
public class CommandTests : IDisposable
{
    private readonly Form _form = new Form();
    private readonly Button _button = new Button();
    private bool _can;
    private int _runs;

    public CommandTests()
    {
        _form.Controls.Add(_button);
        _form.Show();
    }

    public void Dispose() => _form.Dispose();

    /// <summary>
    /// CanExecute reads _can at call time, so a change to _can only reaches a binding once
    /// CanExecuteChanged is raised.
    /// </summary>
    private HardCommand Command() => new HardCommand(() => _runs++, () => _can);

    /// <summary>
    /// Visible and Enabled both start true, so the options theory can see which of them the binding
    /// turned off.
    /// </summary>
    class Bindable : ICommandBindable
    {
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public event EventHandler Click;
        public void DoClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// SetProperty raises the change notification that makes a binding on Command pick up the new
    /// command.
    /// </summary>
    class Vm : PropertyChangedNotifier
    {
        private HardCommand _command;
        public HardCommand Command { get => _command; set => SetProperty(ref _command, value); }
    }

    [Fact]
    public void ButtonFollowsCommandRefreshedByManagerAndExecutesOnClick()
    {
        // _can is still false here, so the binding disables the button at once.
        var binding = ControlBindingManager.Default[_form].AddCommandBinding(_button, Command());
        Assert.False(_button.Enabled);
        _can = true;
        // Changing _can alone does nothing; the manager's pass raises CanExecuteChanged, and the
        // binding then re-reads it.
        CommandManager.Instance.RaiseAllCanExecuteChanged();
        Assert.True(_button.Enabled);
        _button.PerformClick();
        Assert.Equal(1, _runs);
        // After the binding is disposed, a click no longer runs the command.
        binding.Dispose();
        _button.PerformClick();
        Assert.Equal(1, _runs);
    }

    [Theory]
    [InlineData(BindingOptions.None, true, true)]
    [InlineData(BindingOptions.Visible, false, true)]
    [InlineData(BindingOptions.Enabled, true, false)]
    [InlineData(BindingOptions.VisibleEnabled, false, false)]
    public void BindableFollowsOptionsAndClickNeedsCanExecute(BindingOptions options, bool visible, bool enabled)
    {
        var item = new Bindable();
        var command = Command();
        ControlBindingManager.Default[_form].AddCommandBinding(item, command, options);
        // While CanExecute is false, the option flags choose which of Visible and Enabled is
        // turned off; with None, both stay true.
        Assert.Equal((visible, enabled), (item.Visible, item.Enabled));
        item.DoClick();
        // Even when the item stays enabled, a click does not run the command while CanExecute is
        // false.
        Assert.Equal(0, _runs);
        _can = true;
        command.RaiseCanExecuteChanged();
        Assert.True(item.Visible && item.Enabled);
        item.DoClick();
        Assert.Equal(1, _runs);
    }

    [Fact]
    public void ViewModelCommandPropertyRebindsOnChange()
    {
        var vm = new Vm();
        ControlBindingManager.Default[_form].AddCommandBinding(_button, vm, x => x.Command);
        // With no command set, the button is hidden.
        Assert.False(_button.Visible);
        var first = Command();
        vm.Command = first;
        Assert.True(_button.Visible);
        Assert.False(_button.Enabled);
        // The replacement has no CanExecute function, and such a command can always execute, so
        // the button becomes enabled.
        vm.Command = new HardCommand(() => _runs += 10);
        Assert.True(_button.Enabled);
        // The first command is no longer bound, so raising its change leaves the button as the new
        // command set it.
        first.RaiseCanExecuteChanged();
        Assert.True(_button.Enabled);
        _button.PerformClick();
        Assert.Equal(10, _runs);
        // Setting the command back to null hides the button again.
        vm.Command = null;
        Assert.False(_button.Visible);
    }

    [Fact]
    public void HardCommandRunsOnlyWhenAllowed()
    {
        _can = false;
        Command().Execute(null);
        Assert.Equal(0, _runs);
        var disabled = HardCommand.Disabled;
        Assert.False(disabled.CanExecute(null));
        disabled.Execute(null);
        Assert.True(new HardCommand(() => _runs++).CanExecute(null));
    }

    [Fact]
    public void ManagerRaisesOncePerPassForVisibleOrGlobalOwnersAndCountsRegistrations()
    {
        var manager = CommandManager.Instance;
        var hidden = new Form();
        var raised = new int[4];
        var commands = new[] { Command(), Command(), Command(), new HardCommand(() => { }) };
        for (var i = 0; i < 4; i++)
        {
            var n = i;
            commands[i].CanExecuteChanged += (o, e) => raised[n]++;
        }
        manager.Register(commands[0], _form);
        manager.Register(commands[0], null);
        manager.Register(commands[1], hidden);
        manager.Register(commands[2], null);
        manager.Register(commands[2], null);
        manager.Register(commands[3], _form);
        manager.RaiseAllCanExecuteChanged();
        // In one pass each command is raised at most once, even when it is registered twice.
        // commands[1] is skipped while its owner form is hidden. commands[3], built without a
        // CanExecute function, is not raised.
        Assert.Equal(new[] { 1, 0, 1, 0 }, raised);
        hidden.Show();
        // Showing the hidden owner raises its command at once, without another pass.
        Assert.Equal(new[] { 1, 1, 1, 0 }, raised);
        // Registrations are counted: commands[2] was registered twice, so after one Unregister it
        // is still raised on the next pass.
        manager.Unregister(commands[2], null);
        manager.RaiseAllCanExecuteChanged();
        Assert.Equal(new[] { 2, 2, 2, 0 }, raised);
        manager.Unregister(commands[2], null);
        manager.Unregister(commands[0], null);
        manager.Unregister(commands[0], _form);
        manager.Unregister(commands[1], hidden);
        manager.RaiseAllCanExecuteChanged();
        // Once every registration is removed, a pass raises nothing.
        Assert.Equal(new[] { 2, 2, 2, 0 }, raised);
        hidden.Dispose();
    }
}
