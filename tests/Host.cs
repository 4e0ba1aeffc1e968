/*
 * The tests' host, standing in for the desktop app's classes, which are WPF and cannot load here:
 * a main view model that implements IMainView and hands out view models, an adverts view model that
 * writes, reads and moves files as the app's does, a dialog service, the dialogs of other platforms
 * and a timer that the test ticks by hand. They record what they were asked to open or show and
 * answer a question as the test says.
 * HostTest gives every test a new site stand-in, an empty settings and storage folder, a logged-out
 * user and a new host, and closes what the test opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl.Http;
using Flurl.Http.Configuration;
using RefresherCore.Classes;
using RefresherCore.Commands;
using RefresherCore.Handlers;
using RefresherCore.Interfaces;
using RefresherCore.ViewModels;
using SiteStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RefresherCore.Tests
{
    /// <summary>
    /// The core gets its screens, dialogs and timers from this host. The host records URLs,
    /// messages and timers for the tests to inspect, and it answers every question with
    /// ConfirmAnswer.
    /// </summary>
    public class TestHost : MainViewModel, IMainView, IUserDialogs
    {
        public readonly List<Uri> OpenedUrls = new List<Uri>();
        public readonly List<string> Messages = new List<string>();
        public readonly List<TestTimer> Timers = new List<TestTimer>();
        /// <summary>
        /// Every question is answered "yes" unless a test sets this to false before the command
        /// that asks.
        /// </summary>
        public bool ConfirmAnswer = true;
        public bool Exited;
        public bool Minimized;
        public WorkerViewModel ActiveWorkspace;
        public Platform Platform = Platform.PC;

        protected override IDialogService GetDialogService() => new TestDialogService(this);
        public override RelayCommand GetCommand(Action<object> executingAction, Func<object, bool> canExecute) => new RelayCommand(executingAction, canExecute);
        public override HelpViewModel GetHelpViewModel() => new TestHelpViewModel();
        public override AdvertentiesViewModel GetAdvertentiesViewModel() => new TestAdvertentiesViewModel(this);
        public override LoginViewModel GetLoginViewModel() => new TestLoginViewModel();
        public override DonateViewModel GetDonateViewModel(bool showCreditMessage) => new TestDonateViewModel(showCreditMessage);
        public override AdvancedOptionsViewModel GetAdvancedOptionsViewModel() => new TestAdvancedOptionsViewModel();
        public override UpdateInformationViewModel GetUpdateInformationViewModel(bool mandatory) => new TestUpdateInformationViewModel(mandatory);

        public Platform GetPlatform() => Platform;
        public void OpenUrl(Uri uri) => OpenedUrls.Add(uri);
        public void Exit() => Exited = true;
        public void ResetEffect() { }
        public void MinimizeWindow() => Minimized = true;
        /// <summary>
        /// Each timer is added to Timers, so a test can take the one a screen created with
        /// Host.Timers.Single().
        /// </summary>
        public ITimerService CreateTimer() { var timer = new TestTimer(); Timers.Add(timer); return timer; }
        public DonateViewModel GetDonateWindow(bool showCreditMessage) => GetDonateViewModel(showCreditMessage);

        /// <summary>
        /// Adds the workspace only once, however often it is made active, and makes it the one
        /// LoadAndSelect reads.
        /// </summary>
        public void SetActiveWorkspace(WorkerViewModel workspace)
        {
            if (!Workspaces.Contains(workspace))
                Workspaces.Add(workspace);
            ActiveWorkspace = workspace;
        }

        /// <summary>
        /// Disposes the workspace after removing it. CloseOtherInstances and CloseAllWindows both
        /// end here, working on a copied list so that removing does not disturb the loop.
        /// </summary>
        public override void RemoveWorkspace(WorkerViewModel workspace)
        {
            Workspaces.Remove(workspace);
            workspace.Dispose();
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

        public void OnWorkspaceRequestClose(object sender, EventArgs e) => RemoveWorkspace((WorkerViewModel)sender);

        /// <summary>
        /// The message is recorded before the callback runs. A null callback records the message
        /// and does nothing else.
        /// </summary>
        public void Answer(string title, string message, Action<bool> onConfirm)
        {
            Messages.Add(message);
            onConfirm?.Invoke(ConfirmAnswer);
        }

        public void Confirm(ConfirmConfig config) => Answer(config.Title, config.Message, config.OnConfirm);
        public void ShowError(string message, int timeoutMillis) => Messages.Add(message);
        public void Toast(ToastConfig config) => Messages.Add(config.Message);
    }

    public class TestDialogService : DialogService
    {
        private readonly TestHost _host;
        public TestDialogService(TestHost host) { _host = host; }
        public override void ShowInformationDialog(string message) => _host.Messages.Add(message);
        public override void HandleDialog(ConfirmConfig dialog) => _host.Answer(dialog.Title, dialog.Message, dialog.OnConfirm);
    }

    /// <summary>
    /// The timer only records its interval and running state. Fire raises Tick only while it is
    /// running, so a stopped timer stays silent when fired.
    /// </summary>
    public class TestTimer : TimerService
    {
        public TimeSpan Interval;
        public bool Running;
        public override event EventHandler Tick;
        public override void StartTimer() => Running = true;
        public override void StopTimer() => Running = false;
        /// <summary>
        /// Returns the same timer so the core can chain the start call.
        /// </summary>
        public override ITimerService WithTimeSpan(TimeSpan timeSpan) { Interval = timeSpan; return this; }
        public void Fire() { if (Running) Tick?.Invoke(this, EventArgs.Empty); }
    }

    public class TestAdvertentiesViewModel : AdvertentiesViewModel, IAdvertentiesView
    {
        private readonly TestHost _host;
        public readonly List<string> Told = new List<string>();
        public int DonateWindows;
        public int WeekendRefusals;
        public int ListsReloaded;

        public TestAdvertentiesViewModel(TestHost host)
        {
            _host = host;
            // Registers each new screen with the adverts handler, replacing any screen made before
            // it.
            AdvertsHandler.AdvertentiesViewModel = this;
        }

        public bool Loading => LoadingAdvertenties;
        public override void WeekendNotAllowed() => WeekendRefusals++;
        public override void ShowOutOfCreditsDonateWindow() => DonateWindows++;
        public override void RefreshFailed(string message) => Told.Add(message);
        public override void NotifyUser(string message) => Told.Add(message);
        public override string TemporaryPath() => Path.GetTempPath();
        /// <summary>
        /// Counts the reload and then loads the list again. The tests' waits on ListsReloaded and
        /// Loading depend on this order.
        /// </summary>
        public override void AdvertsUpdated(AdvertsUpdatedResult updateResult) { ListsReloaded++; LaadAdvertentiesDelegate(); }
        public override Stream FileStreamForFile(string file) => File.Open(file, FileMode.Open, FileAccess.Read);
        public override void Move(string sourceDirectory, string destinationDirectory) => Directory.Move(sourceDirectory, destinationDirectory);

        public override string WriteByteArrayToFile(string folder, string filename, string extension, byte[] byteStream)
        {
            File.WriteAllBytes(Path.Combine(folder, filename + "." + extension), byteStream);
            // Writes the file as named in the given folder and returns an empty string.
            return string.Empty;
        }

        void IAdvertentiesView.HandleDialog(UserDialog dialog)
        {
            // While auto-refreshing, a dialog only updates the progress text, so nothing is
            // recorded or confirmed. Otherwise only yes/no dialogs pass their callback on, and any
            // other dialog is just recorded.
            if (CurrentAutoRefreshConfiguration.AutoRefreshing)
                ProgressText = dialog.Message;
            else
                _host.Answer(dialog.Title, dialog.Message, dialog.UseYesNo ? dialog.OnConfirm : null);
        }
    }

    public class TestLoginViewModel : LoginViewModel { }
    public class TestHelpViewModel : HelpViewModel { }
    public class TestDonateViewModel : DonateViewModel { public TestDonateViewModel(bool showCreditMessage) : base(showCreditMessage) { } }
    public class TestAdvancedOptionsViewModel : AdvancedOptionsViewModel { }
    public class TestWarningDialogViewModel : WarningDialogViewModel { }
    public class TestUpdateInformationViewModel : UpdateInformationViewModel { public TestUpdateInformationViewModel(bool mandatory) : base(mandatory) { } }

    /// <summary>
    /// Each test class derives from this to get a fresh site, folder, user and host. Dispose closes
    /// the windows and deletes the folder.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly Site Site = new Site();
        protected readonly TestHost Host;
        /// <summary>
        /// A new GUID per test instance, so no test sees another test's settings or files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "refresher-tests-" + Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            // Points the XDG data directory at the test's own folder, so the settings and storage
            // made during the test live there.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
            // Must run before the first request. Each host gets its own Flurl client, so each has
            // its own SiteHandler and cookie jar.
            FlurlHttp.Configure(settings =>
            {
                settings.HttpClientFactory = Site;
                settings.FlurlClientFactory = new PerHostFlurlClientFactory();
            });
            // The logged-in user is shared between tests, so it is logged out and emptied here.
            // The assembly attribute above runs tests one at a time for the same reason.
            var user = WebsiteHandler.Instance.LoggedInUser;
            user.Logout();
            user.Email = user.Password = null;
            user.Adverts.Clear();
            Host = new TestHost();
            // Both the main view model and the dialog service must point at this host before any
            // screen opens.
            MainViewModel.CurrentMainViewModel = Host;
            UserDialogs.Instance = Host;
        }

        public void Dispose()
        {
            Host.CloseAllWindows();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Polls every 50 ms and fails with a message once the time is up. The default of 60
        /// seconds allows about 1200 checks.
        /// </summary>
        protected static async Task Until(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "wachten duurde te lang");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Loads the adverts, waits for loading to end, and selects the listed adverts by id.
        /// SelectedAdvertentie becomes the first selected one, or null when none are given.
        /// </summary>
        protected async Task<TestAdvertentiesViewModel> LoadAndSelect(params Advert[] selected)
        {
            Host.LaadAdvertentiesExecute(null);
            var screen = Assert.IsType<TestAdvertentiesViewModel>(Host.ActiveWorkspace);
            await Until(() => !screen.Loading);
            foreach (var advert in screen.Advertenties.Where(x => selected.Any(s => s.Id == x.ItemId)))
                screen.SelectedDataItems.Add(advert);
            screen.SelectedAdvertentie = (Advertentie)screen.SelectedDataItems.FirstOrDefault();
            return screen;
        }

        protected Account AddUser(int credits = 0, int donated = 0, string postcode = "1234AB")
        {
            // Every call uses the same e-mail address and password, so one account per test is
            // expected.
            var account = Site.AddAccount("verkoper@example.com", "geheim", postcode);
            account.Credits = credits;
            account.Donated = donated;
            return account;
        }

        protected async Task<Account> LogIn(int credits = 0, int donated = 0, string postcode = "1234AB")
        {
            var account = AddUser(credits, donated, postcode);
            // Login must return an empty string, which is taken as success.
            Assert.Equal(string.Empty, await LoginHandler.Login(account.Email, account.Password));
            return account;
        }
    }
}
