/*
 * A command without a parameter that can always run.
 */
using System;
using System.Windows.Input;

namespace RefresherCore.Commands
{
    /// <summary>
    /// Runs a stored action as an ICommand and ignores the command parameter. CanExecuteChanged
    /// keeps no subscribers because CanExecute never changes its answer.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            // A null action fails here at construction, so Execute never needs to check for it.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
