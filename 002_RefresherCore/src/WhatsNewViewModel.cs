/*
 * Exposes the inherited close command as a RelayCommand, built at construction, so
 * CurrentMainViewModel must already be set.
 */
using RefresherCore.Commands;

namespace RefresherCore
{

    public abstract class WhatsNewViewModel : WorkerViewModel
    {
        public RelayCommand CloseWindowCommand { get; private set; }

        public WhatsNewViewModel()
        {
            CloseWindowCommand = CloseCommand as RelayCommand;
        }
    }
}
