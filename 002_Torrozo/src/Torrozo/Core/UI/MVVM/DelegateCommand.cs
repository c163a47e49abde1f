/*
 * Wraps an action and an optional predicate as an ICommand. Each CanExecuteChanged handler is kept
 * both in a private delegate, which RaiseCanExecuteChanged calls, and on
 * CommandManager.RequerySuggested. Execute runs the action without checking CanExecute first.
 */
using System;
using System.Windows.Input;

namespace Torrozo.Core.UI.MVVM
{
    /// <summary>
    /// A command that runs an action with its parameter. canExecute, when given, is asked again on
    /// RaiseCanExecuteChanged and whenever WPF re-queries commands (CommandManager).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                // Also on RequerySuggested, so WPF's own requeries reach the handler; remove takes
                // it off both lists.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; a parameter of another type makes
            // the cast to T throw.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // Read once into a local, so the null check and the call use the same delegate.
            EventHandler handler = _canExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
