/*
 * Loading the user's adverts from the "Laad advertenties" command: the batches of getItems, their
 * findability, and the photos in the adverts' own folders.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace RefresherCore.Tests
{
    /// <summary>
    /// Runs the advert-loading command end to end and checks both the screen it opens and the files
    /// left on disk. Load runs the last global command with that display name, takes the workspace
    /// the host then shows, and waits until its Loading flag drops. Tests that also check photos
    /// wait until the progress text reads "Gereed", because the list and the downloads finish at
    /// different moments. Each test covers one case: a user with a donation gets folders with
    /// photos, a second load reuses them, a logged-out user gets nothing and sends no request, and
    /// a user without a donation gets the list but no user directory.
    /// </summary>
    public class LoadTests : HostTest
    {
        private async Task<TestAdvertentiesViewModel> Load()
        {
            // Last rather than First picks the most recently registered command, so a repeated
            // display name resolves to the newest entry.
            GlobalCommands.Instance.Commands.Last(x => x.DisplayName == "Laad advertenties").Command.Execute(null);
            var screen = Assert.IsType<TestAdvertentiesViewModel>(Host.ActiveWorkspace);
            await Until(() => !screen.Loading);
            return screen;
        }

        [Fact]
        public async Task AdvertsLoadWithHealthAndPhotosInTheirFolders()
        {
            var account = await LogIn(donated: 500);
            var withPhotos = Site.AddAdvert(account, "Fiets & bel", "Een fiets.", photos: 2);
            var withoutPhotos = Site.AddAdvert(account, "Stoel", "Een stoel.", photos: 0);

            var screen = await Load();
            await Until(() => screen.ProgressText == "Gereed");

            // The advert added second is expected first, so the list is not kept in the order the
            // adverts were added.
            Assert.Equal(new[] { withoutPhotos.Id, withPhotos.Id }, screen.Advertenties.Select(x => x.ItemId));
            Assert.Equal("Fiets & bel", screen.Advertenties[1].Title);
            Assert.All(screen.Advertenties, x => Assert.Equal(x.ItemId, x.AdvertHealth.itemId));
            Assert.Equal(100, screen.Progress);
            var folder = screen.Advertenties[1].Folder;
            // Photos are named by their position from 1 with an upper-case JPG extension; sorting
            // keeps the check independent of the order GetFiles returns.
            Assert.Equal(new[] { "1.JPG", "2.JPG" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Equal(Site.Image(withPhotos.ImageIds[1]), File.ReadAllBytes(Path.Combine(folder, "2.JPG")));
            Assert.Empty(Directory.GetFiles(screen.Advertenties[0].Folder));
        }

        [Fact]
        public async Task LoadingAgainDownloadsNothingAgain()
        {
            var account = await LogIn(donated: 500);
            Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 2);
            await Load();
            // Only requests to the image host are counted: the first load of two photos makes
            // exactly two, and the second load must add none.
            var downloads = Site.Requests.Count(x => x.Contains("images.marktplaats.com"));

            var screen = await Load();
            Assert.Single(screen.Advertenties);
            Assert.Equal(2, downloads);
            Assert.Equal(downloads, Site.Requests.Count(x => x.Contains("images.marktplaats.com")));
        }

        [Fact]
        public async Task UserWhoIsNotLoggedOnGetsAnEmptyListWithoutRequests()
        {
            var account = AddUser();
            Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);

            Host.LaadAdvertentiesExecute(null);
            var screen = Assert.IsType<TestAdvertentiesViewModel>(Host.ActiveWorkspace);
            await Until(() => !screen.Loading);

            Assert.Empty(screen.Advertenties);
            Assert.Empty(Site.Requests);
        }

        [Fact]
        public async Task UserWhoMayNotProcessImagesGetsTheListWithoutFolders()
        {
            var account = await LogIn();
            Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);

            var screen = await Load();
            await Until(() => screen.ProgressText == "Gereed");

            Assert.Single(screen.Advertenties);
            // The setup differs from the first test only by the missing donation, and that alone
            // is enough for no user directory to be made.
            Assert.False(Directory.Exists(WebsiteHandler.Instance.LoggedInUser.GetUserDirectory));
        }
    }
}
