/*
 * A command that runs an action with the command parameter and asks a predicate whether it may
 * run; without a predicate it can always run. A host can override CanExecuteChanged to let its UI
 * ask again when it sees fit.
 */
using System;
using System.Windows.Input;

namespace RefresherCore.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public virtual event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
