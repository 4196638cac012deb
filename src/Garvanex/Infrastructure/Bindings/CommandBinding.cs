/*
 * Binds a command to something clickable: a click executes the command with the parameter when
 * CanExecute allows it, and visibility and enabled state follow CanExecute as the options say,
 * again on each CanExecuteChanged. A command that can raise CanExecuteChanged is registered with
 * the CommandManager under the owner while the binding lives.
 */
using System;
using System.Windows.Forms;
using Garvanex.Infrastructure.Bindings.Commands;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// The two derived bindings here hook their target's Click to Target_Click and call Update at
    /// the end of their constructors; the base holds the command wiring and removes it in
    /// OnDisposing.
    /// </summary>
    public abstract class CommandBinding : BindingBase
    {
        protected CommandBinding(Control owner, object target, ICommand command, BindingOptions bindingOptions, object commandParameter)
            : base(target)
        {
            Owner = owner;
            Command = command;
            BindingOptions = bindingOptions;
            CommandParameter = commandParameter;
            // The handler is removed in OnDisposing; otherwise the command would keep a reference
            // to this binding after disposal.
            Command.CanExecuteChanged += Command_CanExecuteChanged;
            // Registration pairs the command with Owner, and OnDisposing unregisters the same
            // pair.
            if (Command is IRaiseCanExecuteChanged raise)
                CommandManager.Instance.Register(raise, Owner);
        }

        public Control Owner { get; }

        public ICommand Command { get; }

        public BindingOptions BindingOptions { get; }

        public object CommandParameter { get; }

        public static void UpdateControl(Control control, bool value, BindingOptions bindingOptions)
        {
            // Options are flags: with Visible | Enabled both properties take the value, and with
            // neither set the control is left untouched.
            if ((bindingOptions & BindingOptions.Visible) != 0)
                control.Visible = value;
            if ((bindingOptions & BindingOptions.Enabled) != 0)
                control.Enabled = value;
        }

        /// <summary>
        /// Same as the Control overload, for targets reached through ICommandBindable.
        /// </summary>
        public static void UpdateControl(ICommandBindable control, bool value, BindingOptions bindingOptions)
        {
            if ((bindingOptions & BindingOptions.Visible) != 0)
                control.Visible = value;
            if ((bindingOptions & BindingOptions.Enabled) != 0)
                control.Enabled = value;
        }

        /// <summary>
        /// Applies the command's CanExecute to the bound target.
        /// </summary>
        public void Update()
        {
            // A CanExecuteChanged that arrives after disposal is ignored here.
            if (!IsDisposed)
                UpdateTarget(Command.CanExecute(CommandParameter));
        }

        protected abstract void UpdateTarget(bool canExecute);

        protected void Target_Click(object sender, EventArgs e)
        {
            // CanExecute is checked again at click time, so a click does nothing when the command
            // cannot run, even if the target is still enabled or the options leave Enabled alone.
            if (Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }

        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            Update();
        }

        protected override void OnDisposing()
        {
            // The event handler and the CommandManager registration are both removed before the
            // base teardown runs.
            Command.CanExecuteChanged -= Command_CanExecuteChanged;
            if (Command is IRaiseCanExecuteChanged raise)
                CommandManager.Instance.Unregister(raise, Owner);
            base.OnDisposing();
        }
    }

    public class ControlCommandBinding : CommandBinding
    {
        public ControlCommandBinding(Control owner, Control control, ICommand command, BindingOptions bindingOptions = BindingOptions.Enabled, object commandParameter = null)
            : base(owner, control, command, bindingOptions, commandParameter)
        {
            Control = control;
            // Update after subscribing gives the control its initial state; until the first
            // CanExecuteChanged, nothing else sets it.
            Control.Click += Target_Click;
            Update();
        }

        public Control Control { get; }

        protected override void UpdateTarget(bool canExecute)
        {
            UpdateControl(Control, canExecute, BindingOptions);
        }

        protected override void OnDisposing()
        {
            // The derived teardown runs first: the click handler goes before the base removes the
            // command wiring.
            Control.Click -= Target_Click;
            base.OnDisposing();
        }
    }

    public class UniversalCommandBinding : CommandBinding
    {
        public UniversalCommandBinding(Control owner, ICommandBindable control, ICommand command, BindingOptions bindingOptions = BindingOptions.Enabled, object commandParameter = null)
            : base(owner, control, command, bindingOptions, commandParameter)
        {
            Control = control;
            Control.Click += Target_Click;
            Update();
        }

        public ICommandBindable Control { get; }

        protected override void UpdateTarget(bool canExecute)
        {
            UpdateControl(Control, canExecute, BindingOptions);
        }

        protected override void OnDisposing()
        {
            Control.Click -= Target_Click;
            base.OnDisposing();
        }
    }
}
