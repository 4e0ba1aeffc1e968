/*
 * Bumps adverts by itself: once started with the adverts selected at that moment (none selected:
 * all of them), a timer of the host raises RefreshAdverts every Settings.AutoRefreshMinutes
 * minutes, or at each of the times in Settings.AutoRefreshTimes (for example "8:00;13:00"), as
 * Settings.AutoRefreshPreference says. A moment that comes while a run is still busy starts no
 * second run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RefresherCore.Classes;
using RefresherCore.Helpers;
using RefresherCore.Interfaces;

namespace RefresherCore
{
    public class AutoRefreshConfiguration : ObservableObject
    {
        public delegate void RefreshAdvertsHandler(AutoRefreshConfiguration configuration, RefreshAdvertsEventArgs eventArgs);

        public event RefreshAdvertsHandler RefreshAdverts;

        private ITimerService _timer;
        private List<string> _advertTitles;
        /// <summary>
        /// The minute of the last run by times, so that one listed time starts one run.
        /// </summary>
        private DateTime _lastTimedRun;

        public bool AutoRefreshing => _timer != null;

        public bool UpdatingAdverts { get; set; }

        public string DisplayText
        {
            get
            {
                if (!AutoRefreshing)
                    return "Automatisch omhoog plaatsen";
                return Settings.AutoRefreshPreference == Settings.RefreshByTimes
                    ? $"Automatisch omhoog plaatsen om {Settings.AutoRefreshTimes} (klik om te stoppen)"
                    : $"Automatisch omhoog plaatsen elke {Settings.AutoRefreshMinutes} minuten (klik om te stoppen)";
            }
        }

        public void StartAutoRefresher(ICollection<object> selectedAdverts)
        {
            _advertTitles = selectedAdverts.Cast<Advertentie>().Select(x => x.Title).ToList();

            if (Settings.AutoRefreshPreference == Settings.RefreshByTimes)
            {
                // Looked at twice a minute, so that no listed minute passes unseen.
                _timer = TimerService.CreateTimer.WithTimeSpan(TimeSpan.FromSeconds(30));
                _timer.Tick += (sender, e) => RefreshAtListedTime();
            }
            else
            {
                _timer = TimerService.CreateTimer.WithTimeSpan(TimeSpan.FromMinutes(Settings.AutoRefreshMinutes));
                _timer.Tick += (sender, e) => Refresh();
            }

            _timer.StartTimer();
            NotifyPropertyChanged(() => AutoRefreshing);
            NotifyPropertyChanged(() => DisplayText);
        }

        public void StopTimer()
        {
            _timer?.StopTimer();
            _timer = null;
            NotifyPropertyChanged(() => AutoRefreshing);
            NotifyPropertyChanged(() => DisplayText);
        }

        private void RefreshAtListedTime()
        {
            var now = DateTime.Now;
            var minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            var listed = Settings.AutoRefreshTimes.Split(';')
                .Select(x => TimeSpan.TryParse(x, out var time) ? time : (TimeSpan?)null)
                .Any(x => x.HasValue && x.Value.Hours == now.Hour && x.Value.Minutes == now.Minute);

            if (listed && minute != _lastTimedRun && Refresh())
                _lastTimedRun = minute;
        }

        private bool Refresh()
        {
            if (UpdatingAdverts)
                return false;

            // Busy from now on; the run that RefreshAdverts starts clears it when it ends.
            UpdatingAdverts = true;
            RefreshAdverts?.Invoke(this, new RefreshAdvertsEventArgs(_advertTitles));
            return true;
        }
    }

    public class RefreshAdvertsEventArgs : EventArgs
    {
        public RefreshAdvertsEventArgs(List<string> advertTitlesToUpdate)
        {
            AdvertTitlesToUpdate = advertTitlesToUpdate;
        }

        public List<string> AdvertTitlesToUpdate { get; }
    }
}
