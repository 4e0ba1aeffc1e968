/*
 * Logging in through the login screen and the login handler on the site stand-in, logging out and
 * in again, and the credits that the maker's server keeps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RefresherCore.Handlers;
using RefresherCore.Helpers;
using Xunit;

namespace RefresherCore.Tests
{
    /// <summary>
    /// Exercises login from two sides: through the login screen opened by its global command, and
    /// through the static login handler. Results are read from the shared logged-in user and from
    /// the session tokens the site recorded. LoginThroughScreen fills the fields, runs the command
    /// and waits until the status leaves its busy text, so the caller sees the outcome of a refused
    /// login as well as of a successful one. Later tests cover the update notice, logging out and
    /// back in with the stored pair, and how spending credits and adding a donation on the account
    /// change the user's credits and weekend flags.
    /// </summary>
    public class LoginTests : HostTest
    {
        private async Task<TestLoginViewModel> LoginThroughScreen(string email, string password, bool rememberMe = false)
        {
            GlobalCommands.Instance.Commands.Last(x => x.DisplayName == "Inloggen").Command.Execute(null);
            var screen = Assert.IsType<TestLoginViewModel>(Host.ActiveWorkspace);
            screen.Email = email;
            screen.Password = password;
            screen.RememberMe = rememberMe;
            screen.LoginCommand.Execute(null);
            // Waiting on the status text instead of LoggedOn also ends the wait when login is
            // refused and LoggedOn never turns true.
            await Until(() => screen.StatusText != "Bezig met inloggen...");
            return screen;
        }

        [Fact]
        public async Task UserWithProfileLogsIn()
        {
            var account = AddUser(credits: 7);
            var screen = await LoginThroughScreen(account.Email, account.Password, rememberMe: true);

            var user = WebsiteHandler.Instance.LoggedInUser;
            Assert.True(user.LoggedOn);
            Assert.Equal(Site.SessionTokens.Single(), user.TokenID);
            Assert.Equal("1234AB", user.UserProfileData.Postcode);
            Assert.Equal("0612345678", user.UserProfileData.PhoneNumber);
            Assert.Equal(7, user.Credits);
            Assert.DoesNotContain(screen, MainViewModel.Workspaces);
            // A new screen starts with the e-mail of this login because rememberMe kept the pair
            // in the settings, as the password check below also shows.
            Assert.Equal(account.Email, new TestLoginViewModel().Email);
            Assert.Equal(account.Password, Settings.Password);
        }

        [Fact]
        public async Task WrongPasswordAndUnknownAccountAreRefusedWithTheReason()
        {
            var account = AddUser();
            var wrong = await LoginThroughScreen(account.Email, "fout");
            Assert.False(WebsiteHandler.Instance.LoggedInUser.LoggedOn);
            Assert.Equal("Onbekend e-mailadres of onjuist wachtwoord.", wrong.StatusText);

            var unknown = await LoginThroughScreen("onbekend@example.com", "geheim");
            Assert.False(WebsiteHandler.Instance.LoggedInUser.LoggedOn);
            Assert.Equal("Onbekend e-mailadres of onjuist wachtwoord.", unknown.StatusText);
            // Neither refused attempt may leave a session token behind.
            Assert.Empty(Site.SessionTokens);
        }

        [Fact]
        public void LoginCannotRunWhileAFieldIsEmpty()
        {
            var screen = new TestLoginViewModel { Email = "verkoper@example.com", Password = "" };
            Assert.False(screen.LoginCommand.CanExecute(null));
            screen.Password = "geheim";
            screen.Email = null;
            Assert.False(screen.LoginCommand.CanExecute(null));
            screen.Email = "verkoper@example.com";
            Assert.True(screen.LoginCommand.CanExecute(null));
        }

        [Fact]
        public async Task UpdateNoticeIsShownMandatoryOnlyForARequiredUpdate()
        {
            var account = AddUser();
            Site.LatestVersion = new Version(99, 0);
            // An empty string means success; a newer latest version only brings an optional notice
            // and the user still ends up logged in.
            Assert.Equal(string.Empty, await LoginHandler.Login(account.Email, account.Password));
            Assert.False(Assert.IsType<TestUpdateInformationViewModel>(Host.ActiveWorkspace).Mandatory);
            Assert.True(WebsiteHandler.Instance.LoggedInUser.LoggedOn);

            Site.RequiredVersion = new Version(99, 0);
            // Once the required version is newer than the running one, Login returns a message,
            // the notice is mandatory and the user stays logged out.
            Assert.NotEmpty(await LoginHandler.Login(account.Email, account.Password));
            Assert.True(Assert.IsType<TestUpdateInformationViewModel>(Host.ActiveWorkspace).Mandatory);
            Assert.False(WebsiteHandler.Instance.LoggedInUser.LoggedOn);
        }

        [Fact]
        public async Task LogoutEmptiesTheUserAndRelogInUsesTheStoredPair()
        {
            await LogIn(credits: 3);
            var user = WebsiteHandler.Instance.LoggedInUser;
            GlobalCommands.Instance.Commands.Last(x => x.DisplayName == "Uitloggen").Command.Execute(null);
            // Logout clears token, credits and profile on the same object taken above, and that
            // object is what the relogin below fills again.
            Assert.False(user.LoggedOn);
            Assert.Null(user.TokenID);
            Assert.Equal(0, user.Credits);
            Assert.Null(user.UserProfileData.Postcode);

            // RelogIn takes no arguments because it reuses the stored pair, and it takes the
            // newest token the site issued.
            Assert.Equal(string.Empty, await LoginHandler.RelogIn());
            Assert.True(user.LoggedOn);
            Assert.Equal(3, user.Credits);
            Assert.Equal(Site.SessionTokens.Last(), user.TokenID);
        }

        [Fact]
        public async Task CreditsFollowTheServerAndTheWeekendRule()
        {
            var account = await LogIn(credits: 2);
            var user = WebsiteHandler.Instance.LoggedInUser;
            // The weekend flags depend on the local clock, so the expected values are derived from
            // today instead of fixed.
            var weekend = DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday;

            // Reporting one updated advert takes the 2 credits down to 1 on both the account and
            // the user; with credits left, WeekendAllowed is true only on a weekday and
            // OutOfCredits only on a weekend.
            Assert.True(await CreditsHandler.AdvertsUpdated(1));
            Assert.Equal(1, account.Credits);
            Assert.Equal(1, user.Credits);
            Assert.Equal(!weekend, user.WeekendAllowed);
            Assert.Equal(weekend, user.OutOfCredits);

            await CreditsHandler.AdvertsUpdated(1);
            Assert.Equal(0, user.Credits);
            Assert.True(user.OutOfCredits);

            // The raised credits and donation are picked up after reporting zero adverts and
            // logging in again, after which weekend use is allowed and the user has credits.
            account.Credits = 5;
            account.Donated = 500;
            await CreditsHandler.AdvertsUpdated(0);
            await LoginHandler.RelogIn();
            Assert.True(user.WeekendAllowed);
            Assert.False(user.OutOfCredits);
        }
    }
}
