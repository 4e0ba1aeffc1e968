/*
 * Base for closable workspaces: the close command raises RequestClose, which
 * MainViewModel.Workspaces forwards to the current host.
 */
using System;
using System.Windows.Input;
using RefresherCore.Commands;

namespace RefresherCore
{
    public class WorkerViewModel : ViewModelBase
    {
        private RelayCommand _closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                // Built on the first read through the current MainViewModel's factory, which must
                // be set by then.
                if (_closeCommand == null)
                    _closeCommand = (MainViewModel.CurrentMainViewModel as MainViewModel).GetCommand(OnRequestClose, null);
                return _closeCommand;
            }
        }

        public event EventHandler RequestClose;

        private void OnRequestClose(object obj)
        {
            EventHandler handler = RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
