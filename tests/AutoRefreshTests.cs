/*
 * Auto-refresh on the adverts screen: a timer of the host bumps the selected adverts every so many
 * minutes or at the listed times, never while a run is busy, until it is stopped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RefresherCore.Helpers;
using Xunit;

namespace RefresherCore.Tests
{
    public class AutoRefreshTests : HostTest
    {
        [Fact]
        public async Task ByMinutesBumpsTheSelectedAdvertsOneRunAtATimeUntilStopped()
        {
            // Thirty minutes should come back as the timer's interval and in the screen's text, so
            // the setting is taken at the moment auto-refresh starts.
            Settings.AutoRefreshMinutes = 30;
            var account = await LogIn(credits: 5);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var stoel = Site.AddAdvert(account, "Stoel", "Een stoel.", photos: 1);
            var tafel = Site.AddAdvert(account, "Tafel", "Een tafel.", photos: 1);
            var screen = await LoadAndSelect(fiets, stoel);

            // Executing the same command a second time, further down, stops auto-refresh again, so
            // the command works as an on/off switch.
            screen.AutoRefresh.Execute(null);
            var timer = Host.Timers.Single();
            Assert.Equal(TimeSpan.FromMinutes(30), timer.Interval);
            Assert.True(screen.CurrentAutoRefreshConfiguration.AutoRefreshing);
            Assert.Contains("elke 30 minuten", screen.AutoRefreshConfigText);
            // Manual bumping is expected to be disabled while auto-refresh is on.
            Assert.False(screen.PlaatsOmhoog.CanExecute(null));

            // The second Fire comes while the first run is still busy. The credits show that it
            // starts nothing: 5 - 2 = 3 means one credit per selected advert, whereas a second run
            // would leave 1.
            timer.Fire();
            timer.Fire();
            await Until(() => screen.ListsReloaded == 1 && !screen.Loading);

            // A bump replaces each selected advert with a copy under a new id, so the site keeps
            // three adverts: tafel, untouched, and the two copies.
            Assert.Equal(3, Site.Adverts.Count);
            Assert.Contains(tafel, Site.Adverts);
            Assert.DoesNotContain(fiets, Site.Adverts);
            Assert.DoesNotContain(stoel, Site.Adverts);
            Assert.Equal(3, account.Credits);

            screen.AutoRefresh.Execute(null);
            Assert.False(screen.CurrentAutoRefreshConfiguration.AutoRefreshing);
            Assert.False(timer.Running);
        }

        [Fact]
        public async Task ByTimesBumpsAtTheListedTimesOnly()
        {
            Settings.AutoRefreshPreference = Settings.RefreshByTimes;
            var account = await LogIn(credits: 5);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect();

            // The listed times are two hours before and after now, and neither matches the current
            // minute, so the first tick is expected to leave the advert as it is.
            var now = DateTime.Now;
            Settings.AutoRefreshTimes = $"{now.AddHours(-2):HH:mm};{now.AddHours(2):HH:mm}";
            screen.AutoRefresh.Execute(null);
            var timer = Host.Timers.Single();
            timer.Fire();
            Assert.Equal(fiets, Assert.Single(Site.Adverts));

            // The times are changed after auto-refresh has started, and the next tick bumps, so
            // the test relies on the times being read when the timer fires.
            Settings.AutoRefreshTimes = $"{now:HH:mm};{now.AddMinutes(1):HH:mm}";
            timer.Fire();
            await Until(() => screen.ListsReloaded == 1 && !screen.Loading);
            Assert.NotEqual(fiets.Id, Assert.Single(Site.Adverts).Id);
            // Stops the auto-refresh so that no running timer outlives the test.
            screen.AutoRefresh.Execute(null);
        }

        [Fact]
        public async Task LoggingOutStopsTheAutoRefresh()
        {
            var account = await LogIn(credits: 5);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);
            screen.AutoRefresh.Execute(null);
            var timer = Host.Timers.Single();

            // Logging out goes through the last global command named "Uitloggen".
            GlobalCommands.Instance.Commands.Last(x => x.DisplayName == "Uitloggen").Command.Execute(null);
            Assert.False(timer.Running);
            // TestTimer.Fire does nothing once the timer is stopped. The delay leaves half a
            // second for a run that should not exist to show up in the adverts or the credits.
            timer.Fire();
            await Task.Delay(500);

            Assert.Equal(fiets, Assert.Single(Site.Adverts));
            Assert.Equal(5, account.Credits);
            Assert.False(WebsiteHandler.Instance.LoggedInUser.LoggedOn);
        }
    }
}
