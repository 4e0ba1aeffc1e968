/*
 * The settings, help and donate screens, the pages that the main screen opens, its warning and
 * window commands, and a Flurl client that does not follow redirects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Flurl.Http;
using RefresherCore.Handlers;
using RefresherCore.Helpers;
using Xunit;

namespace RefresherCore.Tests
{
    /// <summary>
    /// Checks the screens around the main view through the host's commands and the effects it
    /// records: the messages it shows, the URLs it opens, its answer to a confirmation and its
    /// window flags. Options set on one advanced-options screen are read back by a new instance,
    /// which shows they are stored outside the screen. Options that depend on the user need a login
    /// first. The last test uses no host: a one-shot local HTTP server answers with a redirect, to
    /// show that a Flurl client with redirects disabled returns the 302 itself.
    /// </summary>
    public class ScreenTests : HostTest
    {
        [Fact]
        public void SettingsAreKeptAndReadBackByANewScreen()
        {
            Host.AdvancedOptionsCommand.Execute(null);
            var options = Assert.IsType<TestAdvancedOptionsViewModel>(Host.ActiveWorkspace);
            options.DeleteAdvert = false;
            options.SMS = true;
            options.CreateSleep = 5;
            options.AutoRefreshMinutes = 45;
            options.AutoRefreshTimes = "9:00;17:30";
            options.UseThreading = true;
            options.AutomaticRefreshByTimes = true;

            var again = new TestAdvancedOptionsViewModel();
            Assert.False(again.DeleteAdvert);
            Assert.True(again.SMS);
            Assert.False(again.Email);
            Assert.Equal(5, again.CreateSleep);
            Assert.Equal(45, again.AutoRefreshMinutes);
            Assert.Equal("9:00;17:30", again.AutoRefreshTimes);
            Assert.True(again.UseThreading);
            Assert.True(again.AutomaticRefreshByTimes);
            Assert.False(again.AutomaticRefreshByMinutes);
        }

        [Fact]
        public void InvalidTimeListsAreRefusedAndTheStoredListStays()
        {
            var options = new TestAdvancedOptionsViewModel();
            options.AutoRefreshTimes = "9:00;negen";
            options.AutoRefreshTimes = "";
            // Each invalid value adds one message to the host, the first naming the part that is
            // not a time, and neither value replaces the stored list.
            Assert.Equal(new[] { "De waarde negen is geen geldige tijd", "Geen tijden invuld, vul in als bijv. 08:00;13:00;18:00" }, Host.Messages);
            Assert.Equal("8:00;13:00;18:00", Settings.AutoRefreshTimes);
        }

        [Fact]
        public async Task LocalCachingIsADonorsOption()
        {
            await LogIn();
            var options = new TestAdvancedOptionsViewModel();
            Settings.UseLocalImages = false;
            // Without a donation the switch is refused: the property stays false, the setting is
            // not written, one message is shown and the donate screen opens.
            options.LocalCaching = true;

            Assert.False(options.LocalCaching);
            Assert.False(Settings.UseLocalImages);
            Assert.Equal("Dit is beschikbaar nadat je me een drankje hebt aangeboden ;-)", Host.Messages.Single());
            Assert.IsType<TestDonateViewModel>(Host.ActiveWorkspace);
        }

        [Fact]
        public async Task ResetPhotosClearsTheLocalPhotoFoldersAfterAsking()
        {
            var account = await LogIn(donated: 500);
            Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            Host.LaadAdvertentiesExecute(null);
            var screen = (TestAdvertentiesViewModel)Host.ActiveWorkspace;
            await Until(() => screen.ProgressText == "Gereed");
            var folder = screen.Advertenties.Single().Folder;
            var options = new TestAdvancedOptionsViewModel();

            // ConfirmAnswer is the host's reply to the confirmation question: a no keeps the
            // folder, and only a yes deletes it.
            Host.ConfirmAnswer = false;
            options.ResetPhotos.Execute(null);
            Assert.True(Directory.Exists(folder));

            Host.ConfirmAnswer = true;
            options.ResetPhotos.Execute(null);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void HelpListsItsQuestions()
        {
            Host.QuestionsCommand.Execute(null);
            var help = Assert.IsType<TestHelpViewModel>(Host.ActiveWorkspace);
            Assert.True(help.Questions.Count > 3);
            Assert.All(help.Questions, x => Assert.False(string.IsNullOrEmpty(x.Answer)));
            Assert.Contains(help.Questions, x => x.QuestionType == QuestionType.Belangrijk && x.Answer.Contains("credit"));
        }

        [Fact]
        public async Task PagesWarningAndWindowReachTheHost()
        {
            var account = AddUser();
            account.CreditAmount = 25;
            await LoginHandler.Login(account.Email, account.Password);
            // The text is built from the credit amount set on the account before login, 25 here.
            var donate = new TestDonateViewModel(true);
            Assert.StartsWith("Credits op?", donate.DonateText);
            Assert.Contains("heb je er weer 25", donate.DonateText);
            donate.DonatePayPalCommand.Execute(null);
            Host.DonateCommand.Execute(null);
            GlobalCommands.Instance.Commands.Last(x => x.DisplayName == "Plaats nieuwe advertentie").Command.Execute(null);
            // Three commands each open one URL, checked in the order they were opened: the donate
            // screen's payment link, the donate command's page and the new-advert page.
            Assert.Equal(new[] { "donaties.example", "refresher.peltato.nl", "www.marktplaats.nl" }, Host.OpenedUrls.Select(x => x.Host));

            // Accepting hides the warning without exiting, declining exits, and minimize sets its
            // own flag.
            Host.AcceptWarning.Execute(null);
            Assert.False(Host.ShowWarning);
            Assert.False(Host.Exited);
            Host.DeclineWarning.Execute(null);
            Assert.True(Host.Exited);
            Host.MinimizeCommand.Execute(null);
            Assert.True(Host.Minimized);
        }

        [Fact]
        public void WarningAcceptedOffPcLeavesTheAppOpen()
        {
            // With the platform set to Android, constructing the dialog alone leaves the warning
            // hidden and the app open.
            Host.Platform = Platform.Android;
            new TestWarningDialogViewModel();

            Assert.False(Host.ShowWarning);
            Assert.False(Host.Exited);
        }

        [Fact]
        public async Task ClientWithRedirectsDisabledDoesNotFollowThem()
        {
            // A listener on port 0 gets a free port from the system and is stopped at once, so
            // HttpListener, which needs a fixed port, can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The reply is set up before the request goes out and answers only this one request
            // with 302 and a Location on the same server; it is awaited afterwards so any failure
            // in it shows in the test.
            var answer = listener.GetContextAsync().ContinueWith(task =>
            {
                task.Result.Response.StatusCode = 302;
                task.Result.Response.RedirectLocation = $"http://127.0.0.1:{port}/elders";
                task.Result.Response.Close();
            });

            var client = new FlurlClient().DisableRedirects();
            // AllowAnyHttpStatus keeps Flurl from throwing on the 3xx status, so the response can
            // be inspected.
            var response = await client.Request($"http://127.0.0.1:{port}/").AllowAnyHttpStatus().GetAsync();
            await answer;

            // Found is 302; following the redirect would have needed a second request to /elders,
            // which this listener never answers.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.EndsWith("/elders", response.Headers.Location.ToString());
        }
    }
}
