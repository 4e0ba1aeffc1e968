/*
 * Drives the listings screen: it shows the logged-in user's adverts and offers commands to bump,
 * delete, open, or clear local photos of the selected adverts, reporting progress through bindable
 * properties. Every bump, whether from a command or from the auto-refresh configuration's
 * RefreshAdverts event, goes through PlaatsAdvertentiesOmhoog, which resets progress, logs in
 * again, reloads credits and passes the list to AdvertsHandler.UpdateAdverts. Finished adverts
 * come back through the AdvertsHandler.AdvertUpdated event and are gathered in a shared bag until
 * the expected count is reached. AdvertUpdatingFinished then picks the message for the user and
 * calls the platform hooks that derived classes implement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Windows;
using Acr.UserDialogs;
using HtmlAgilityPack;
using PCLStorage;
using Newtonsoft.Json;
using RefresherCore.Classes;
using System.IO;
using RefresherCore.Handlers;
using RefresherCore.Commands;

namespace RefresherCore
{
    #region ViewModel implementations

    /// <summary>
    /// Shared base for the platform view models; derived classes implement the abstract dialog,
    /// notification and file members, and the bump and delete flow below calls back into them.
    /// </summary>
    public abstract class AdvertentiesViewModel : WorkerViewModel
    {
        #region Methods
        /// <summary>
        /// AdvertUpdatingFinished is the caller of WeekendNotAllowed, ShowOutOfCreditsDonateWindow,
        /// RefreshFailed, NotifyUser and AdvertsUpdated, so these hooks run when a bump run ends.
        /// </summary>
        public abstract void WeekendNotAllowed();
        public abstract void ShowOutOfCreditsDonateWindow();
        public abstract void RefreshFailed(string message);
        public abstract string TemporaryPath();
        public abstract void AdvertsUpdated(AdvertsUpdatedResult updateResult);
        public abstract void NotifyUser(string message);
        public abstract string WriteByteArrayToFile(string folder, string filename, string extension, byte[] byteStream);
        public abstract Stream FileStreamForFile(string file);
        public abstract void Move(string sourceDirectory, string destinationDirectory);
        #endregion

        #region Constructor
        public AdvertentiesViewModel()
        {
            // The delegate fields are pointed at LaadAdvertenties and VerwijderVanLijst here,
            // before any command can run.
            LaadAdvertentiesDelegate = new ProcessNewAdvertlist(LaadAdvertenties);
            VerwijderAdvertentieVanLijst = VerwijderVanLijst;
            DisplayName = "Uw advertenties";

            CurrentAutoRefreshConfiguration.RefreshAdverts += CurrentAutoRefreshConfiguration_RefreshAdverts;
            // InitCommands casts MainViewModel.CurrentMainViewModel and calls into it, so that
            // main view model must already exist before any instance of this class is created.
            InitCommands();
            // Without this subscription a bump run would never reach AdvertUpdatingFinished;
            // OnDispose removes it again.
            AdvertsHandler.AdvertUpdated += AdvertUpdateFinished;
        }
        #endregion

        #region Private
        /// <summary>
        /// Automatische omhoog plaatsen van de hele advertentie lijst.
        /// </summary>
        private void CurrentAutoRefreshConfiguration_RefreshAdverts(AutoRefreshConfiguration configuration, RefreshAdvertsEventArgs eventArgs)
        {
            // An empty title list means every advert is bumped; otherwise adverts are picked by
            // Title, e.g. titles {"Fiets"} against three adverts where one is titled Fiets gives a
            // one-item list. Adverts that share a matched title are all picked.
            List<Advertentie> advertentiesToUpdate =
                eventArgs.AdvertTitlesToUpdate.Count == 0 ?
                Advertenties.ToList()
                :
                Advertenties.Where(x => eventArgs.AdvertTitlesToUpdate.Contains(x.Title)).ToList();

            // The returned task is not awaited, so this handler returns at the first await inside;
            // the end of the run is signalled later through AdvertUpdateFinished.
            PlaatsAdvertentiesOmhoog(advertentiesToUpdate);
        }

        /// <summary>
        /// Vult variabelen in dat wordt toegepast op de UI
        /// </summary>
        private void ReportProgress(Tuple<int, string> currentProgress)
        {
            // A negative percentage leaves Progress as it was, which allows text-only reports; an
            // empty text likewise keeps the previous ProgressText.
            if (currentProgress.Item1 >= 0)
            {
                Progress = currentProgress.Item1;
            }
            ProgressText = currentProgress.Item2 != "" ? currentProgress.Item2 : ProgressText;
        }

        /// <summary>
        /// Initialiseren van commands zodat er dmv binding gebruikt kan worden van UI.
        /// </summary>
        private void InitCommands()
        {
            // AutoRefresh has no CanExecute predicate and only toggles the auto-refresher; the
            // other commands are built by MainViewModel.GetCommand with predicates that require a
            // non-empty SelectedDataItems.
            AutoRefresh = new RefresherCore.Commands.DelegateCommand(AutoRefreshExecute);
            PlaatsOmhoog = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(PlaatsAdvertentiesOmhoogExecute, CanPlaatsOmhoogExecute);
            PlaatsOmhoogDeleteFirstCommand = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(PlaatsAdvertentiesOmhoogDeleteFirstExecute, CanPlaatsOmhoogExecute);
            OpenAdvertentie = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(WebsiteExecute, param => SelectedDataItems.Count > 0);
            OpenAdvertentieFotos = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(OpenAdvertentieFotosExecute, param => SelectedDataItems.Count > 0);
            VerwijderAdvertentieFotos = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(VerwijderAdvertentieFotosExecute, param => SelectedDataItems.Count > 0);
            VerwijderAdvertentie = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(VerwijderAdvertentiesExecute, param => SelectedDataItems.Count > 0);

            // Each CommandViewModel pairs a command with its Dutch label; these wrappers are what
            // get registered in the shared GlobalCommands list.
            PlaatsOmhoogCommand = new CommandViewModel("Plaats omhoog", PlaatsOmhoog);
            VerwijderAdvertentieCommand = new CommandViewModel("Verwijder", VerwijderAdvertentie);
            OpenAdvertentieCommand = new CommandViewModel("Open advertentie", OpenAdvertentie);
            OpenAdvertentieFotosCommand = new CommandViewModel("Open advertentie-foto's", OpenAdvertentieFotos);
            VerwijderAdvertentieFotosCommand = new CommandViewModel("Verwijder advertentie-foto's (van PC)", VerwijderAdvertentieFotos);

            GlobalCommands.Instance.Commands.Add(PlaatsOmhoogCommand);
            GlobalCommands.Instance.Commands.Add(VerwijderAdvertentieCommand);
            GlobalCommands.Instance.Commands.Add(OpenAdvertentieCommand);

            // The two photo commands are registered only when the platform is PC.
            if (MainViewModel.CurrentMainViewModel.GetPlatform() == RefresherCore.Platform.PC)
            {
                GlobalCommands.Instance.Commands.Add(VerwijderAdvertentieFotosCommand);
                GlobalCommands.Instance.Commands.Add(OpenAdvertentieFotosCommand);
            }
        }

        private void VerwijderVanLijst(Advertentie advert)
        {
            // Removes the advert object from the logged-in user's list, which is the same
            // collection the view binds to.
            Advertenties.Remove(advert);
        }

        #region Override
        protected override void OnDispose()
        {
            // OnDispose undoes the constructor's registrations: the commands leave the shared list
            // and AdvertUpdated is unsubscribed, so a disposed view model no longer takes part in
            // bump runs. The photo commands are removed on every platform, though only PC added
            // them.
            base.OnDispose();
            CurrentAutoRefreshConfiguration.StopTimer();

            GlobalCommands.Instance.Commands.Remove(PlaatsOmhoogCommand);
            GlobalCommands.Instance.Commands.Remove(OpenAdvertentieCommand);
            GlobalCommands.Instance.Commands.Remove(VerwijderAdvertentieCommand);
            GlobalCommands.Instance.Commands.Remove(OpenAdvertentieFotosCommand);
            GlobalCommands.Instance.Commands.Remove(VerwijderAdvertentieFotosCommand);
            AdvertsHandler.AdvertUpdated -= AdvertUpdateFinished;
        }
        #endregion

        #region Commando ganger
        /// <summary>
        /// Starten of stoppen van het automatisch omhoog plaatsen.
        /// </summary>
        private void AutoRefreshExecute()
        {
            // Toggles auto-refresh: when idle it starts with the current selection as-is,
            // otherwise it stops the timer.
            if (!CurrentAutoRefreshConfiguration.AutoRefreshing)
            {
                CurrentAutoRefreshConfiguration.StartAutoRefresher(SelectedDataItems);
            }
            else
            {
                CurrentAutoRefreshConfiguration.StopTimer();
            }
        }
        #endregion

        private void thread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }
        #endregion

        #region Protected

        /// <summary>
        /// Shared by the RefreshAdverts subscription, the AutoRefreshing guards on the bump
        /// commands, and the UpdatingAdverts flag that a run sets and AdvertUpdatingFinished
        /// clears.
        /// </summary>
        public AutoRefreshConfiguration CurrentAutoRefreshConfiguration { get; } = new AutoRefreshConfiguration();

        /// <summary>
        /// True only while LaadAdvertenties is waiting for AdvertsHandler.LoadAdverts; because that
        /// method is async void, this flag is the only sign here that a load is running.
        /// </summary>
        protected bool LoadingAdvertenties = false;
        /// <summary>
        /// A single load uses a 0–100 scale; bump and delete runs raise this to 100 per advert.
        /// </summary>
        private int _maxprogress = 100;

        public delegate void ProcessNewAdvertlist();
        public delegate void RemoveFromAdvertenties(Advertentie advert);
        public delegate void AddLog(string item);

        protected ProcessNewAdvertlist LaadAdvertentiesDelegate;
        protected RemoveFromAdvertenties VerwijderAdvertentieVanLijst;
        protected AddLog Log;

        /// <summary>
        /// Collects adverts reported back through AdvertUpdated during the current bump run; it is
        /// replaced by a new bag when each run starts and gives the run's result when it ends. A
        /// ConcurrentBag accepts additions from several threads.
        /// </summary>
        private ConcurrentBag<Advertentie> progressedAdverts;

        #endregion

        #region Velden
        private ObservableCollection<Advertentie> _advertenties;
        private Advertentie _selectedAdvertentie = null;
        private String _progressText;
        private int _progress = 0;
        private bool _allMembersChecked;
        private Task<AdvertsUpdatedResult> _advertsHandlerTask;
        #endregion

        #region Commands cmd
        public DelegateCommand AutoRefresh { get; private set; }
        public RelayCommand PlaatsOmhoog { get; private set; }
        public CommandViewModel PlaatsOmhoogCommand { get; private set; }

        public RelayCommand PlaatsOmhoogDeleteFirstCommand { get; private set; }

        public RelayCommand OpenAdvertentie { get; private set; }
        public RelayCommand OpenAdvertentieFotos { get; private set; }
        public RelayCommand VerwijderAdvertentieFotos { get; private set; }

        public CommandViewModel OpenAdvertentieFotosCommand { get; private set; }
        public CommandViewModel VerwijderAdvertentieFotosCommand { get; private set; }
        public CommandViewModel OpenAdvertentieCommand { get; private set; }

        public RelayCommand VerwijderAdvertentie { get; private set; }
        public CommandViewModel VerwijderAdvertentieCommand { get; private set; }

        #endregion

        #region Member variabelen
        /// <summary>
        /// Holds the selection captured by the last photo-delete or advert-delete command; the
        /// confirmation callbacks read it after the dialog closes, not at the moment of the click.
        /// </summary>
        private List<Advertentie> toDeletePhotos = new List<Advertentie>();

        private List<Advertentie> _selectedAdvertenties = new List<Advertentie>();
        /// <summary>
        /// Number of adverts in the current bump run; AdvertUpdateFinished treats the run as
        /// finished once this many adverts have finished.
        /// </summary>
        private int _advertsExpected = 0;
        /// <summary>
        /// Counted up once per finished advert, so that only the last one ends the run.
        /// </summary>
        private int _advertsFinished = 0;
        /// <summary>
        /// Filled by the view with the selected rows; the commands cast every item to Advertentie,
        /// so an item of any other type would make the cast throw.
        /// </summary>
        public ICollection<object> _selectedDataItems = new Collection<object>();
        #endregion

        #region Props
        /// <summary>
        /// Reads through to the logged-in user's list on every access rather than keeping its own
        /// copy, so bindings only see a replaced list after PropertyChanged is raised for
        /// Advertenties.
        /// </summary>
        public ObservableCollection<Advertentie> Advertenties => WebsiteHandler.Instance.LoggedInUser.Adverts;

        public ICollection<object> SelectedDataItems { get => _selectedDataItems; set => _selectedDataItems = value; }

        public Advertentie SelectedAdvertentie
        {
            get => _selectedAdvertentie;
            set
            {
                _selectedAdvertentie = value;
                OnPropertyChanged("SelectedAdvertentie");
            }
        }

        /// <summary>
        /// Computed on every read; nothing in this class raises PropertyChanged for it.
        /// </summary>
        public string AutoRefreshConfigText => CurrentAutoRefreshConfiguration.DisplayText;

        public Advertentie CurrentAdvertBeingUpdated { get; set; } = null;

        public String ProgressText
        {
            get => _progressText;
            set
            {
                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        public int MaxProgress
        {
            get => _maxprogress;
            set
            {
                _maxprogress = value;
                OnPropertyChanged("MaxProgress");
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public bool AllMembersChecked
        {
            get => _allMembersChecked;
            set
            {
                _allMembersChecked = value;
                OnPropertyChanged("AllMembersChecked");
            }
        }
        #endregion

        private void ReportUpdateProgress(Tuple<Advertentie, Tuple<int, string>> currentProgress)
        {
            // Same handling as the inline handler in PlaatsAdvertentiesOmhoog; unlike
            // ReportProgress, a negative value is written to Progress unchanged.
            CurrentAdvertBeingUpdated = currentProgress.Item1;
            Progress = currentProgress.Item2.Item1;
            ProgressText = currentProgress.Item2.Item2 != "" ? currentProgress.Item2.Item2 : ProgressText;
        }

        /// <summary>
        /// Laadt alle advertenties op het marktplaats account op.
        /// </summary>
        public async void LaadAdvertenties()
        {
            // Because this method is async void, callers cannot await it; progress from the load
            // arrives through ReportProgress on the 0–100 scale set just below.
            LoadingAdvertenties = true;
            MaxProgress = 100;

            User loggedInUser = WebsiteHandler.Instance.LoggedInUser;
            ObservableCollection<Advertentie> tempAdverts;

            //Laad alle advertenties
            tempAdverts = await AdvertsHandler.LoadAdverts(
                new Progress<Tuple<int, string>>(ReportProgress)
            );

            //Stel gebruiker's advertenties in
            loggedInUser.Adverts = tempAdverts;

            // Needed because Advertenties has no setter of its own to raise the event; without it
            // the list view would keep showing the previous collection.
            OnPropertyChanged("Advertenties");

            LoadingAdvertenties = false;
        }

        /// <summary>
        /// Plaats een lijst van advertenties omhoog.
        /// </summary>
        private async Task PlaatsAdvertentiesOmhoog(List<Advertentie> advertsToRefresh)
        {
            // MaxProgress allows 100 units per advert, e.g. 3 adverts give 300. The values
            // AdvertsHandler reports are written to Progress as they arrive, without any
            // rescaling.
            Progress = 0;
            MaxProgress = advertsToRefresh.Count * 100;
            toDeletePhotos = new List<Advertentie>();

            // Logs in again and reloads credits before any advert is sent, so the run starts from
            // a fresh session and a current credit count.
            await LoginHandler.RelogIn();
            CreditsHandler.ReloadCredits();

            // Progress<T> captures the caller's synchronization context when it is constructed, so
            // these updates are posted back to it. Each report names the advert being processed,
            // and an empty text keeps the previous message.
            Progress<Tuple<Advertentie, Tuple<int, string>>> handler = new Progress<Tuple<Advertentie, Tuple<int, string>>>
           (
               currentProgress =>
               {
                   CurrentAdvertBeingUpdated = currentProgress.Item1;
                   Progress = currentProgress.Item2.Item1;
                   ProgressText = currentProgress.Item2.Item2 != "" ? currentProgress.Item2.Item2 : ProgressText;
               }
           );
            // This source travels with the run and comes back in every AdvertUpdated callback,
            // where a cancelled source ends the run early.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            // Stays true until AdvertUpdatingFinished clears it at the end of the run.
            CurrentAutoRefreshConfiguration.UpdatingAdverts = true;
            // The expected count and the bag are reset before UpdateAdverts starts, because its
            // callbacks compare the two as soon as adverts finish.
            _advertsExpected = advertsToRefresh.Count;

            progressedAdverts = new ConcurrentBag<Advertentie>();
            _advertsFinished = 0;

            await AdvertsHandler.UpdateAdverts(
                advertsToRefresh,
                handler,
                cancellationTokenSource
            );
        }

        public event EventHandler ProcessedUpdatingAdverts;

        /// <summary>
        /// Start het omhoog plaatsen van de geselecteerde advertentie(s).
        /// </summary>
        private void PlaatsAdvertentiesOmhoogExecute(object obj)
        {
            // Skipped while auto-refresh is running, the same condition CanPlaatsOmhoogExecute
            // checks, so a manual run does not start alongside it. The task is not awaited.
            if (!CurrentAutoRefreshConfiguration.AutoRefreshing)
            {
                PlaatsAdvertentiesOmhoog(SelectedDataItems.Cast<Advertentie>().ToList());
            }
        }

        /// <summary>
        /// Start het omhoog plaatsen van de geselecteerde advertentie(s). LET OP!!! Dit doet 'verwijder eerst'
        /// </summary>
        private void PlaatsAdvertentiesOmhoogDeleteFirstExecute(object obj)
        {
            if (!CurrentAutoRefreshConfiguration.AutoRefreshing)
            {
                List<Advertentie> toPlaceOnTop = SelectedDataItems.Cast<Advertentie>().ToList();

                foreach (Advertentie advert in toPlaceOnTop)
                {
                    // The flag is set on the shared advert objects themselves, which is how
                    // AdvertsHandler receives the delete-first choice for each one.
                    advert.DeleteBeforeRefreshing = true;
                }

                PlaatsAdvertentiesOmhoog(toPlaceOnTop);
            }
        }

        /// <summary>
        /// Triggered bij voltooien omhoog plaatsen.
        /// </summary>
        public void AdvertUpdateFinished(Advertentie advert, CancellationTokenSource cancellationTokenSource)
        {
            // Called once per finished advert through AdvertsHandler.AdvertUpdated. The run ends
            // when cancellation was requested or this is the _advertsExpected-th finished advert,
            // counted atomically so that two adverts finishing at once end it only once; e.g.
            // with 3 expected, the third callback builds the result from all three.
            progressedAdverts.Add(advert);

            if (cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Dispose();
            }

            if (cancellationTokenSource.IsCancellationRequested || Interlocked.Increment(ref _advertsFinished) == _advertsExpected)
            {
                AdvertsUpdatedResult updateResult = new AdvertsUpdatedResult(progressedAdverts.ToList());

                // The advert that closed the run is added to FailedAdverts when it did not succeed,
                // is not still waiting for its online status and is not there already; a pending
                // online check does not count as a failure.
                if (advert.AdvertUpdateResult.UpdateResult != UpdateResult.Succeeded && !advert.AdvertUpdateResult.WaitingForAdvertOnlineStatus && !updateResult.FailedAdverts.Contains(advert))
                {
                    updateResult.FailedAdverts.Add(advert);
                }

                AdvertUpdatingFinished(updateResult);
            }
        }

        private void AdvertUpdatingFinished(AdvertsUpdatedResult result)
        {
            // Clears the flag set in PlaatsAdvertentiesOmhoog before any message is shown.
            CurrentAutoRefreshConfiguration.UpdatingAdverts = false;

            // Message priority: running out of credits comes before any other failure. Otherwise
            // several failures get one combined RefreshFailed message, and a single failure
            // reaches NotifyUser only when it carries an error text.
            if (result.FailedAdverts.Any(x => x.AdvertUpdateResult.UpdateResult == UpdateResult.OutOfCredits))
            {
                // On PC the hooks are called directly and the method returns here, so
                // AdvertsUpdated is not reached on this path. Other platforms call the hooks once,
                // on the main thread, and then continue to AdvertsUpdated.
                if (MainViewModel.CurrentMainViewModel.GetPlatform() == Platform.PC)
                {
                    ShowOutOfCreditsDonateWindow();

                    if (!CreditsHandler.WeekendAllowed)
                        WeekendNotAllowed();
                    return;
                }
             
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowOutOfCreditsDonateWindow();

                    if (!CreditsHandler.WeekendAllowed)
                    {
                        WeekendNotAllowed();
                    }
                });
            }
            else if (result.FailedAdverts.Count > 1)
            {
                // For 2 failures the text is the count line followed by both PostErrorMessage
                // values, separated by a blank line.
                RefreshFailed($"{result.FailedAdverts.Count} advertentie(s) niet omhoog geplaatst\r\n"
                    + string.Join(Environment.NewLine + Environment.NewLine, result.FailedAdverts.Select(x => x.AdvertUpdateResult.PostErrorMessage)));
            }
            else if (result.FailedAdverts.Count == 1 && result.FailedAdverts.First() != null && !string.IsNullOrEmpty(result.FailedAdverts.First().AdvertUpdateResult.PostErrorMessage))
            {
                NotifyUser(result.FailedAdverts.First().AdvertUpdateResult.PostErrorMessage);
            }

            AdvertsUpdated(result);
        }

        /// <summary>
        /// Open de advertentie op de website, in de browser.
        /// </summary>
        private void WebsiteExecute(object obj)
        {
            // The link is built from SelectedAdvertentie, the single focused row, and not from
            // SelectedDataItems; with no focused row nothing opens, even when rows are selected.
            if (SelectedAdvertentie == null)
            {
                //nothing selected
                return;
            }

            // The address is a fixed short-link prefix followed by the advert id from
            // AdvertInfoAdvertId().
            Uri uri = new Uri("http://link.marktplaats.nl/" + SelectedAdvertentie.AdvertInfoAdvertId());

            // On PC the link opens through the main view model's OpenUrl; other platforms use
            // Device.OpenUri from Xamarin.Forms.
            if (MainViewModel.CurrentMainViewModel.GetPlatform() == Platform.PC)
            {
                MainViewModel.CurrentMainViewModel.OpenUrl(uri);
            }
            else
            {
                Device.OpenUri(uri);
            }
        }

        /// <summary>
        /// Open de foto's van de advertentie die op pc/laptop/mac is gedownload.
        /// </summary>
        protected virtual void OpenAdvertentieFotosExecute(object obj)
        {

        }

        /// <summary>
        /// Verwijder de foto's van de advertentie die op pc/laptop/mac is gedownload.
        /// </summary>
        protected virtual void VerwijderAdvertentieFotosExecute(object obj)
        {
            ConfirmConfig conf = new ConfirmConfig();
            conf.Title = "Bevestiging";
            // The selection is captured now; the deletion itself runs later, inside the dialog
            // callback.
            toDeletePhotos = SelectedDataItems.Cast<Advertentie>().ToList();

            // Both the single-item title and the count come from the captured selection.
            conf.Message = toDeletePhotos.Count == 1
                ? $"De foto's op je apparaat van advertentie '{toDeletePhotos.First().Title}' worden verwijderd. Wil je doorgaan?"
                : $"Weet je zeker dat je de foto's van je apparaat van de {toDeletePhotos.Count} geselecteerde advertenties wilt verwijderen?";

            conf.SetAction(doDeleteAdverts =>
            {
                // Without a true confirmation, the callback returns before touching any folder.
                if (!doDeleteAdverts)
                {
                    return;
                }
                foreach (Advertentie advert in toDeletePhotos)
                {
                    // Each advert's Folder path is resolved through PCLStorage, blocking inside
                    // the callback until the lookup finishes; a null result skips that advert.
                    IFolder folder = FileSystem.Current.GetFolderFromPathAsync(advert.Folder).ConfigureAwait(false).GetAwaiter().GetResult();

                    if (folder != null)
                    {
                        folder.DeleteAsync();
                    }
                }
            });

            AdvertsHandler.HandleDialog(conf);
        }

        /// <summary>
        /// Shared CanExecute for both bump commands: requires at least one selected item and no
        /// auto-refresh running.
        /// </summary>
        public bool CanPlaatsOmhoogExecute(object obj)
        {
            return SelectedDataItems.Count > 0 && !CurrentAutoRefreshConfiguration.AutoRefreshing;
        }

        /// <summary>
        /// Verwijder advertentie(s) van de marktplaats rekening.
        /// </summary>
        private void VerwijderAdvertentiesExecute(object obj)
        {
            // Numbering starts at 1 and MaxProgress allows 100 units per advert, e.g. 2 selected
            // adverts give MaxProgress 200, and calls numbered 1 and 2, each with a total of 2.
            int advertNumber = 1;
            Progress = 0;

            // The toDeletePhotos field is reused here to hold the adverts to delete; the
            // confirmation callback reads it.
            toDeletePhotos = SelectedDataItems.Cast<Advertentie>().ToList();

            MaxProgress = toDeletePhotos.Count * 100;

            ConfirmConfig conf = new ConfirmConfig();
            conf.Title = "Bevestiging";

            if (toDeletePhotos.Count == 1)
                conf.Message = String.Format("Weet je zeker dat je advertentie '{0}' wilt verwijderen?", toDeletePhotos.First().Title);
            else
                conf.Message = String.Format("Weet je zeker dat je de {0} geselecteerde advertenties wilt verwijderen?", toDeletePhotos.Count);

            conf.SetAction(doDeleteAdverts =>
            {
                // Declining the dialog leaves both the adverts and the list untouched.
                if (!doDeleteAdverts)
                {
                    return;
                }

                //Alle advertenties verwijderen op basis van de keuze van het dialog scherm.
                foreach (Advertentie advert in toDeletePhotos)
                {
                    // Every selected advert is flagged before the first delete call.
                    advert.IsBeingDeleted = true;
                }
                foreach (Advertentie advert in toDeletePhotos)
                {
                    // advertNumber is incremented after each call, so every delete receives its
                    // own position along with the same total.
                    AdvertsHandler.DeleteAdvertExecute(advert, new Progress<Tuple<int, string>>(ReportProgress), advertNumber++, toDeletePhotos.Count, true);
                }
                // Reloads the whole list from the account afterward, which replaces the collection
                // behind Advertenties.
                LaadAdvertenties();
            });

            AdvertsHandler.HandleDialog(conf);
        }
    }
    #endregion

    /// <summary>
    /// Command wrapper class voor meerdere commando's achter elkaar in het icoon gedeelte van het programma.
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Initialize a new instance of the CommandViewModel class.
        /// </summary>
        public CommandViewModel(string displayName, ICommand command)
        {
            // A null command is rejected here, so Command is never null once construction
            // succeeds.
            if (command == null)
                throw new ArgumentNullException("command");

            base.DisplayName = displayName;
            this.Command = command;
        }
        #endregion

        #region Command
        /// <summary>
        /// Returns the command that invokes this object's Action.
        /// </summary>
        public ICommand Command { get; private set; }
        #endregion
    }
}
