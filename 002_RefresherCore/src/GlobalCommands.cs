/*
 * The one list of labelled commands that the main screen shows: the main view model adds the
 * login, logout, load and new-advert commands, and the adverts screen adds its own while it exists.
 */
using System.Collections.ObjectModel;

namespace RefresherCore
{
    public class GlobalCommands
    {
        public static GlobalCommands Instance { get; } = new GlobalCommands();

        private GlobalCommands()
        {
        }

        public ObservableCollection<CommandViewModel> Commands { get; } = new ObservableCollection<CommandViewModel>();
    }
}
