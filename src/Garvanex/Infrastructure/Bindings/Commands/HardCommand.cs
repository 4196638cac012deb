/*
 * Wraps delegates as a command: CanExecute is true when no predicate is given, and Execute runs
 * the action only when CanExecute allows it. CanRaiseCanExecuteChanged is true only when a
 * predicate exists, so the manager skips commands that are always enabled.
 */
using System;
using System.Windows.Input;

namespace Garvanex.Infrastructure.Bindings.Commands
{
    public class HardCommand : ICommand, IRaiseCanExecuteChanged
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _execute;

        public HardCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Adapts parameterless delegates by ignoring the parameter. A null predicate stays null,
        /// so CanRaiseCanExecuteChanged stays false.
        /// </summary>
        public HardCommand(Action execute, Func<bool> canExecute = null) :
            this(x => execute(),
                canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
        }


        /// <summary>
        /// Each access builds a new instance. CanExecute is always false, so the null action is
        /// never invoked.
        /// </summary>
        public static ICommand Disabled => new HardCommand(null, () => false);

        public event EventHandler CanExecuteChanged;


        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter)) _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        public bool CanRaiseCanExecuteChanged => _canExecute != null;

        private void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
