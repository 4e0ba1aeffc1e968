/*
 * The start of the program: it makes the app's main view model the core's current one and shows
 * the main window with it. Once the window is loaded, and so watches the dialog list, the start-up
 * dialogs are placed.
 */
using System.Windows;
using Marktplaats.ViewModels;
using Marktplaats.Views;

namespace Marktplaats
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var viewModel = new MainViewModel();
            RefresherCore.MainViewModel.CurrentMainViewModel = viewModel;

            var window = new MainView { DataContext = viewModel };
            window.Loaded += (sender, args) => viewModel.ShowStartupDialogs();
            MainWindow = window;
            window.Show();
        }
    }
}
