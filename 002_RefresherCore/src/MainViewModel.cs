/*
 * Acts as the shared base for the app's main screen. It keeps static, lazily built collections of
 * workspaces, commands and log lines, and sends everything that needs the platform through the
 * IMainView held in CurrentMainViewModel. Assigning CurrentMainViewModel builds the login, logout,
 * load-listings and post-listing commands and registers them globally, so it must happen before
 * any command or workspace close command is requested. Each command asks the concrete subclass for
 * a view model, closes other instances where needed and activates it on the host. Close requests
 * from workspaces in the collection reach the host, and a startup warning stays shown until it is
 * accepted; declining exits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using RefresherCore.Classes;
using RefresherCore.Commands;
using RefresherCore.Interfaces;
using RefresherCore.ViewModels;
using Splat;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace RefresherCore
{
    /// <summary>
    /// Subclasses supply the platform pieces: the dialog service, the command factory, the
    /// workspace view models and RemoveWorkspace.
    /// </summary>
    public abstract class MainViewModel : WorkerViewModel
    {
        #region Fields
        public delegate void CloseWindow(WorkerViewModel workspace);
        public static IWorkspaceCollection dispatchingCollection;
        /// <summary>
        /// Shared by every instance through the static Workspaces property and created on the first
        /// read.
        /// </summary>
        private static ObservableCollection<WorkerViewModel> _workspaces;
        private static IMainView _currentMainViewModel;

        private static ObservableCollection<CommandViewModel> _commands;
        private bool _showWarning;
        private static ObservableCollection<string> _log;
        private ICommand _acceptWarning;
        private ICommand _declineWarning;
        private RelayCommand _advancedOptionsCommand;
        private RelayCommand _questionsCommand;
        private RelayCommand _donateCommand;
        private string _progressText;
        private int _progress;
        private List<string> DataItems = new List<string>();
        private readonly string ProgressKlaar = "Gereed";
        private Color _contentColor;
        private ObservableCollection<Advertentie> _advertenties;
        private Advertentie _selectedAdvertentie;
        #endregion

        #region Properties
        public RelayCommand MinimizeCommand { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Setting ShowWarning calls the virtual ChangedShowWarning, and ConfigureServices calls
        /// the abstract GetDialogService. Both run from this base constructor, so the overrides
        /// execute before a derived constructor's body and cannot rely on fields that body sets.
        /// </summary>
        public MainViewModel()
        {
            DisplayName = "ZALRERIX Apps - Marktplaats Refresher";

            ShowWarning = true;
            ConfigureServices();
        }

        private void ConfigureServices()
        {
            // Installs the subclass's dialog service in the shared CoreServices slot; each new
            // MainViewModel replaces the previous one.
            CoreServices.DialogService = GetDialogService();
        }
        #endregion

        #region Abstract Functions
        protected abstract IDialogService GetDialogService();
        public abstract void RemoveWorkspace(WorkerViewModel workspace);
        public abstract RelayCommand GetCommand(Action<object> executingAction, Func<object, bool> canExecute);
        public abstract HelpViewModel GetHelpViewModel();
        public abstract AdvertentiesViewModel GetAdvertentiesViewModel();
        public abstract LoginViewModel GetLoginViewModel();
        public abstract DonateViewModel GetDonateViewModel(bool showCreditMessage);
        public abstract AdvancedOptionsViewModel GetAdvancedOptionsViewModel();
        public abstract UpdateInformationViewModel GetUpdateInformationViewModel(bool mandatory);
        #endregion

        #region Shared Functions
        /// <summary>
        /// The handler is attached when the collection is created, so add and remove tracking
        /// covers every workspace ever put in it.
        /// </summary>
        public static ObservableCollection<WorkerViewModel> Workspaces
        {
            get
            {
                if (_workspaces == null)
                {
                    _workspaces = new ObservableCollection<WorkerViewModel>();
                    _workspaces.CollectionChanged += OnWorkspacesChanged;
                }
                return _workspaces;
            }
        }

        /// <summary>
        /// Keeps RequestClose subscriptions in step with membership: added workspaces get the
        /// handler and removed ones lose it, so a removed workspace no longer forwards close
        /// requests. A Replace change carries both lists, and the two loops handle them in turn.
        /// </summary>
        private static void OnWorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count != 0)
                foreach (WorkerViewModel workspace in e.NewItems)
                    workspace.RequestClose += OnWorkspaceRequestClose;

            if (e.OldItems != null && e.OldItems.Count != 0)
                foreach (WorkerViewModel workspace in e.OldItems)
                    workspace.RequestClose -= OnWorkspaceRequestClose;

        }

        /// <summary>
        /// Static so it can be hooked without an instance; it forwards to whichever host is current
        /// when the close is requested, so one must be set by then.
        /// </summary>
        private static void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            CurrentMainViewModel.OnWorkspaceRequestClose(sender, e);
        }

        /// <summary>
        /// Static so that workspaces and static helpers can reach the host without holding a
        /// reference to it.
        /// </summary>
        public static IMainView CurrentMainViewModel
        {
            get
            {
                return _currentMainViewModel;
            }
            set
            {
                _currentMainViewModel = value;

                // The assigned value must also be a MainViewModel, because assigning it
                // immediately builds its commands.
                var viewModel = value as MainViewModel;
                viewModel.InitializeMainViewModel();
            }
        }

        private void InitializeMainViewModel()
        {
            InitCommands();
        }

        public static ObservableCollection<CommandViewModel> Commands
        {
            get
            {
                if (_commands == null)
                {
                    _commands = new ObservableCollection<CommandViewModel>();
                }
                return _commands;
            }
        }

        public static int DeleteSleep { get; set; }

        public static int CreateSleep { get; set; }

        private void InitMarktplaatsOrganizer()
        {
            Advertenties = new ObservableCollection<Advertentie>();
        }

        /// <summary>
        /// Runs on the instance just assigned to CurrentMainViewModel. Each run appends four entries
        /// to GlobalCommands, not to the static Commands collection.
        /// </summary>
        private void InitCommands()
        {
            CommandViewModel login = new CommandViewModel("Inloggen", GetCommand(LoginExecute, CanLoginExecute));

            // Logout is enabled exactly when login is not: a logged-on user sees Inloggen disabled
            // and Uitloggen enabled.
            CommandViewModel logout = new CommandViewModel("Uitloggen", GetCommand(LogoutExecute, param => !CanLoginExecute(param)));

            // Loading listings needs LoggedOn to be true, the same condition that enables logout.
            CommandViewModel getAdverts = new CommandViewModel("Laad advertenties", GetCommand(LaadAdvertentiesExecute, CanLoadAdverts));

            CommandViewModel postAd = new CommandViewModel("Plaats nieuwe advertentie", GetCommand(PlaatsNieuweAdvertentieExecute, null));

            MinimizeCommand = GetCommand(MinimizeWindow, null);

            GlobalCommands.Instance.Commands.Add(login);
            GlobalCommands.Instance.Commands.Add(logout);
            GlobalCommands.Instance.Commands.Add(getAdverts);
            GlobalCommands.Instance.Commands.Add(postAd);
        }

        private bool CanLoadAdverts(object obj)
        {
            return WebsiteHandler.Instance.LoggedInUser.LoggedOn;
        }

        public bool ShowWarning
        {
            get
            {
                return _showWarning;
            }
            // ChangedShowWarning runs before the notification, so a subclass can react to the new
            // value before bindings update.
            set
            {
                _showWarning = value;
                ChangedShowWarning();
                OnPropertyChanged("ShowWarning");
            }
        }

        protected virtual void ChangedShowWarning()
        {
        }

        public static ObservableCollection<string> Log
        {
            get
            {
                if (_log == null)
                    _log = new ObservableCollection<string>();
                return _log;
            }
            set
            {
                _log = value;
            }
        }

        /// <summary>
        /// Both warning commands are created on first read; a value assigned through the setter
        /// replaces the default.
        /// </summary>
        public ICommand AcceptWarning
        {
            get
            {
                if (_acceptWarning == null)
                    _acceptWarning = new DelegateCommand(() => WarningExecute(true));
                return _acceptWarning;
            }
            set
            {
                _acceptWarning = value;
            }
        }

        public ICommand DeclineWarning
        {
            get
            {
                if (_declineWarning == null)
                    _declineWarning = new DelegateCommand(() => WarningExecute(false));
                return _declineWarning;
            }
            set
            {
                _declineWarning = value;
            }
        }

        public RelayCommand AdvancedOptionsCommand
        {
            get
            {
                if (_advancedOptionsCommand == null)
                    _advancedOptionsCommand = GetCommand(ShowAdvancedOptions, null);
                return _advancedOptionsCommand;
            }
            set
            {
                _advancedOptionsCommand = value;
            }
        }

        /// <summary>
        /// Does nothing until a host is set.
        /// </summary>
        private void MinimizeWindow(object obj)
        {
            if (CurrentMainViewModel != null)
            {
                CurrentMainViewModel.MinimizeWindow();
            }

        }

        public RelayCommand QuestionsCommand
        {
            get
            {
                if (_questionsCommand == null)
                    _questionsCommand = GetCommand(ShowQuestions, null);
                return _questionsCommand;
            }
            set
            {
                _questionsCommand = value;
            }
        }

        public RelayCommand DonateCommand
        {
            get
            {
                if (_donateCommand == null)
                {
                    // On every platform except PC the link opens through Xamarin.Forms
                    // Device.OpenUri; on PC the host's OpenUrl handles it.
                    // PlaatsNieuweAdvertentieExecute uses the same split.
                    _donateCommand = GetCommand(param =>
                    {
                        var uri = new Uri("http://refresher.peltato.nl/index.php/doneren");
                        if (CurrentMainViewModel.GetPlatform() != Platform.PC)
                            Device.OpenUri(uri);
                        else
                            CurrentMainViewModel.OpenUrl(uri);
                    }, null);
                }
                return _donateCommand;
            }
            set
            {
                _donateCommand = value;
            }
        }

        /// <summary>
        /// Log is static, but the notification is raised on this instance, so only bindings to this
        /// instance's Log refresh.
        /// </summary>
        private void AddLog(string phrase)
        {
            Log.Add(phrase);
            OnPropertyChanged("Log");
        }

        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Declining calls the host's Exit first; if Exit returns, the warning is still hidden and
        /// ResetEffect runs, the same as after accepting.
        /// </summary>
        private void WarningExecute(bool accepted = false)
        {
            if (!accepted)
                CurrentMainViewModel.Exit();
            ShowWarning = false;
            CurrentMainViewModel.ResetEffect();
        }

        public Color ContentColor
        {
            get
            {
                return _contentColor;
            }
            set
            {
                _contentColor = value;
                OnPropertyChanged("ContentColor");
            }
        }

        #endregion

        #region Command functions
        private bool CanLoginExecute(object obj)
        {
            return !WebsiteHandler.Instance.LoggedInUser.LoggedOn;
        }

        /// <summary>
        /// Closes other instances of the listings workspace before activating this one, starts
        /// loading, then raises a change for User so that bindings to it refresh.
        /// </summary>
        public void LaadAdvertentiesExecute(object obj)
        {
            AdvertentiesViewModel vm = GetAdvertentiesViewModel();
            CurrentMainViewModel.CloseOtherInstances(vm);
            CurrentMainViewModel.SetActiveWorkspace(vm);
            vm.LaadAdvertenties();
            OnPropertyChanged("User");
        }

        private void PlaatsNieuweAdvertentieExecute(object obj)
        {
            var uri = new Uri("https://www.marktplaats.nl/syi/plaatsAdvertentie.html");

            if (CurrentMainViewModel.GetPlatform() != Platform.PC)
                Device.OpenUri(uri);
            else
                CurrentMainViewModel.OpenUrl(uri);
        }

        /// <summary>
        /// Logs the user out first, then closes all windows so that no workspace keeps showing the
        /// previous session.
        /// </summary>
        private void LogoutExecute(object obj)
        {
            WebsiteHandler.Instance.LoggedInUser.Logout();
            CurrentMainViewModel.CloseAllWindows();
        }

        /// <summary>
        /// Follows the same close-others-then-activate order as loading listings, but loads
        /// nothing.
        /// </summary>
        private void LoginExecute(object obj)
        {
            LoginViewModel vm = GetLoginViewModel();
            CurrentMainViewModel.CloseOtherInstances(vm);
            CurrentMainViewModel.SetActiveWorkspace(vm);
        }

        /// <summary>
        /// Unlike login and listings, these do not close other instances first.
        /// </summary>
        private void ShowAdvancedOptions(object obj)
        {
            CurrentMainViewModel.SetActiveWorkspace(GetAdvancedOptionsViewModel());
        }

        private void ShowQuestions(object obj)
        {
            CurrentMainViewModel.SetActiveWorkspace(GetHelpViewModel());
        }

        /// <summary>
        /// A static entry point that still needs an instance: it asks the current host, cast to
        /// MainViewModel, for the donate view model, so CurrentMainViewModel must be set.
        /// </summary>
        public static void ShowDonateWindow(bool showCreditMessage = false)
        {
            var vm = (CurrentMainViewModel as MainViewModel).GetDonateViewModel(showCreditMessage);
            CurrentMainViewModel.SetActiveWorkspace(vm);
        }


        #endregion

        /// <summary>
        /// The logged-in user, whose credits the main window shows.
        /// </summary>
        public User User => WebsiteHandler.Instance.LoggedInUser;

        public ObservableCollection<Advertentie> Advertenties
        {
            get
            {
                return _advertenties;
            }
            set
            {
                _advertenties = value;
            }
        }

        public Advertentie SelectedAdvertentie
        {
            get
            {
                return _selectedAdvertentie;
            }
            set
            {
                _selectedAdvertentie = value;
                OnPropertyChanged("SelectedAdvertentie");
            }
        }
    }
}
