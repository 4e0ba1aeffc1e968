/*
 * The PC host of the core: it answers Platform.PC, opens pages in the default browser, keeps the
 * workspaces and the one shown, hands out the app's view models, a message box dialog service and
 * a DispatcherTimer, and holds in TheList the dialog windows that the main window places over its
 * content: the start-up warning until it is accepted (the content is blurred meanwhile), the
 * update notice, and what's new after the version changed.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Infragistics.Controls.Interactions;
using Marktplaats.Views;
using RefresherCore;
using RefresherCore.Commands;
using RefresherCore.Helpers;
using RefresherCore.Interfaces;

namespace Marktplaats.ViewModels
{
    public class MainViewModel : RefresherCore.MainViewModel, IMainView
    {
        private WorkerViewModel _activeWorkspace;
        private XamDialogWindow _warning;

        public ObservableCollection<XamDialogWindow> TheList { get; } = new ObservableCollection<XamDialogWindow>();

        public WorkerViewModel ActiveWorkspace
        {
            get => _activeWorkspace;
            private set
            {
                _activeWorkspace = value;
                OnPropertyChanged("ActiveWorkspace");
            }
        }

        public void ShowStartupDialogs()
        {
            if (ShowWarning)
            {
                _warning = ShowDialog(new WarningDialogView(), new WarningDialogViewModel(this));
                ((MainView)Application.Current.MainWindow).blurContentContainer.Effect = new BlurEffect { Radius = 8 };
            }

            if (Settings.LastUsedVersion != Constants.Version.ToString())
            {
                Settings.LastUsedVersion = Constants.Version.ToString();
                ShowDialog(new WhatsNewView(), new WhatsNewViewModel());
            }
        }

        /// <summary>
        /// Takes the dialog window out of the window that defines it and adds it to TheList, where
        /// the main window places it; closing the view model hides it.
        /// </summary>
        private XamDialogWindow ShowDialog(Window view, WorkerViewModel viewModel)
        {
            var dialog = (XamDialogWindow)view.FindName("myDialogWindow");
            ((Panel)dialog.Parent).Children.Remove(dialog);
            view.Close();
            dialog.DataContext = viewModel;
            dialog.Header = viewModel.DisplayName;
            viewModel.RequestClose += (sender, e) => dialog.Visibility = Visibility.Collapsed;
            TheList.Add(dialog);
            return dialog;
        }

        protected override void ChangedShowWarning()
        {
            if (!ShowWarning && _warning != null)
                _warning.Visibility = Visibility.Collapsed;
        }

        #region IMainView
        public Platform GetPlatform() => Platform.PC;

        public void OpenUrl(Uri uri)
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }

        public void Exit()
        {
            Application.Current.Shutdown();
        }

        public void ResetEffect()
        {
            ((MainView)Application.Current.MainWindow).blurContentContainer.Effect = null;
        }

        public void MinimizeWindow()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The update notice is a dialog; every other view model becomes the shown workspace.
        /// </summary>
        public void SetActiveWorkspace(WorkerViewModel workspace)
        {
            if (workspace is RefresherCore.ViewModels.UpdateInformationViewModel)
            {
                ShowDialog(new UpdateInformationView(), workspace);
                return;
            }
            if (!Workspaces.Contains(workspace))
                Workspaces.Add(workspace);
            ActiveWorkspace = workspace;
        }

        public void CloseOtherInstances(WorkerViewModel workspace)
        {
            foreach (var other in Workspaces.Where(x => x.GetType() == workspace.GetType() && x != workspace).ToList())
                RemoveWorkspace(other);
        }

        public void CloseAllWindows()
        {
            foreach (var workspace in Workspaces.ToList())
                RemoveWorkspace(workspace);
        }

        public void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            RemoveWorkspace((WorkerViewModel)sender);
        }

        public ITimerService CreateTimer() => new TimerService();

        public RefresherCore.DonateViewModel GetDonateWindow(bool showCreditMessage) => GetDonateViewModel(showCreditMessage);
        #endregion

        #region Abstract members of the core
        protected override IDialogService GetDialogService() => new DialogService();

        public override void RemoveWorkspace(WorkerViewModel workspace)
        {
            Workspaces.Remove(workspace);
            workspace.Dispose();
            if (ActiveWorkspace == workspace)
                ActiveWorkspace = Workspaces.LastOrDefault();
        }

        public override RelayCommand GetCommand(Action<object> executingAction, Func<object, bool> canExecute) => new RequeryCommand(executingAction, canExecute);

        public override RefresherCore.HelpViewModel GetHelpViewModel() => new HelpViewModel();

        public override RefresherCore.AdvertentiesViewModel GetAdvertentiesViewModel() => new AdvertentiesViewModel();

        public override RefresherCore.LoginViewModel GetLoginViewModel() => new LoginViewModel();

        public override RefresherCore.DonateViewModel GetDonateViewModel(bool showCreditMessage) => new DonateViewModel(showCreditMessage);

        public override RefresherCore.ViewModels.AdvancedOptionsViewModel GetAdvancedOptionsViewModel() => new AdvancedOptionsViewModel();

        public override RefresherCore.ViewModels.UpdateInformationViewModel GetUpdateInformationViewModel(bool mandatory) => new UpdateInformationViewModel(mandatory);
        #endregion

        /// <summary>
        /// A command whose buttons ask again whether it can run whenever WPF requeries.
        /// </summary>
        private class RequeryCommand : RelayCommand
        {
            public RequeryCommand(Action<object> execute, Func<object, bool> canExecute) : base(execute, canExecute)
            {
            }

            public override event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
        }
    }
}
