/*
 * The adverts screen's commands on the site stand-in: bumping (also "delete first"), deleting
 * adverts and their local photos, opening an advert, and the adverts handler's public calls.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using RefresherCore.Handlers;
using RefresherCore.Helpers;
using Xunit;

namespace RefresherCore.Tests
{
    public class BumpTests : HostTest
    {
        /// <summary>
        /// A run ends either by reloading the list or by opening the donate window, so the helper
        /// waits until those two counts together reach the number of runs and no load is in
        /// progress.
        /// </summary>
        private static async Task Bumped(TestAdvertentiesViewModel screen, int runs = 1)
        {
            await Until(() => screen.ListsReloaded + screen.DonateWindows >= runs && !screen.Loading);
        }

        /// <summary>
        /// Uses the local clock, as the weekend check in the test below needs.
        /// </summary>
        private static bool IsWeekend => DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task TwoAdvertsWithPhotosAreBumped(bool threading)
        {
            // Each case runs twice, once with threading for adverts and once without, and both are
            // expected to give the same result.
            Settings.UseThreadingForAdverts = threading;
            var account = await LogIn(credits: 5, donated: 500);
            var fiets = Site.AddAdvert(account, "Fiets", "Een <b>fiets</b>.", photos: 2, askingPrice: 4500);
            var stoel = Site.AddAdvert(account, "Stoel", "Een stoel.", photos: 1, modelType: "bidding");
            // Deep-cloned before the bump so that the comparison does not depend on the originals'
            // Data, keyed by title because the copies get new ids.
            var before = new[] { fiets, stoel }.ToDictionary(x => x.Title, x => x.Data.DeepClone());
            var screen = await LoadAndSelect(fiets, stoel);

            screen.PlaatsOmhoog.Execute(null);
            await Bumped(screen);

            Assert.Equal(2, Site.Adverts.Count);
            foreach (var copy in Site.Adverts)
            {
                Assert.DoesNotContain(copy.Id, new[] { fiets.Id, stoel.Id });
                // The description contains HTML, so this checks that the copy gets it back exactly
                // as it was.
                Assert.Equal(before[copy.Title]["description"], copy.Data["description"]);
                Assert.True(JToken.DeepEquals(before[copy.Title]["priceModel"], copy.Data["priceModel"]));
            }
            Assert.Equal(2, Site.Adverts.Single(x => x.Title == "Fiets").ImageIds.Count);
            Assert.Single(Site.Adverts.Single(x => x.Title == "Stoel").ImageIds);
            // Two adverts cost two credits: 5 - 2 = 3. Both copies must also have been confirmed
            // to the maker's server.
            Assert.Equal(3, account.Credits);
            Assert.Equal(2, Site.ProcessedAdverts.Count(x => x.Confirmed));
            Assert.Empty(screen.Told);
            Assert.Equal(1, screen.ListsReloaded);
            // The list reloaded after the run must show exactly the copies' ids, compared as
            // sorted sequences.
            Assert.Equal(Site.Adverts.Select(x => x.Id).OrderBy(x => x), screen.Advertenties.Select(x => x.ItemId).OrderBy(x => x));
        }

        [Fact]
        public async Task DeleteFirstRemovesTheOldAdvertBeforePostingTheCopy()
        {
            var account = await LogIn(credits: 1);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);

            screen.PlaatsOmhoogDeleteFirstCommand.Execute(null);
            await Bumped(screen);

            var copy = Assert.Single(Site.Adverts);
            Assert.NotEqual(fiets.Id, copy.Id);
            Assert.Equal("Fiets", copy.Title);
            // The InRange check fails if the remove request was never sent (index -1) or came
            // after the post. It also fails if no post was made, because IndexOf then gives -1 and
            // the range becomes 0 to -2.
            var removed = Site.Requests.FindIndex(x => x.EndsWith("/my-account/sell/remove.json"));
            Assert.InRange(removed, 0, Site.Requests.IndexOf("POST https://api.marktplaats.nl/v1/advertisements") - 1);
            Assert.Empty(screen.Told);
        }

        [Fact]
        public async Task UserWithoutCreditsPostsNothingAndIsAskedToDonate()
        {
            var account = await LogIn(credits: 0);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);

            screen.PlaatsOmhoog.Execute(null);
            await Bumped(screen);

            Assert.Equal(1, screen.DonateWindows);
            // A weekend refusal is expected only when the test runs on a Saturday or Sunday.
            Assert.Equal(IsWeekend ? 1 : 0, screen.WeekendRefusals);
            Assert.DoesNotContain("POST https://api.marktplaats.nl/v1/advertisements", Site.Requests);
            Assert.Equal(0, account.Credits);
            Assert.Equal(fiets.Id, Assert.Single(Site.Adverts).Id);
        }

        [Fact]
        public async Task RefusedCopyGivesTheCreditBackAndTellsTheSitesMessage()
        {
            // The empty postcode makes the site refuse the copy. The credit must be given back
            // (still 2), and the site's message must reach the user exactly once.
            var account = await LogIn(credits: 2, donated: 500, postcode: "");
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);

            screen.PlaatsOmhoog.Execute(null);
            await Bumped(screen);

            Assert.Equal(2, account.Credits);
            Assert.Contains("Vul een geldige postcode in.", Assert.Single(screen.Told));
            Assert.Equal(fiets.Id, Assert.Single(Site.Adverts).Id);
        }

        [Fact]
        public async Task CopyThatComesOnlineLateAndWhosePhotosAreRefusedOnceIsPostedAgainInItsPlace()
        {
            var account = await LogIn(credits: 2);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);
            // Set only after loading, so only adverts made from here on answer 404 twice before
            // their page is online, and the first edit form gets a server error.
            Site.PagesBeforeOnline = 2;
            Site.EditRefusals = 1;

            screen.PlaatsOmhoog.Execute(null);
            await Bumped(screen);

            var copy = Assert.Single(Site.Adverts);
            Assert.NotEqual(fiets.Id, copy.Id);
            // After the delays and the refused edit, there is one copy with its one photo, one
            // credit is spent (2 → 1), and the user is told nothing.
            Assert.Single(copy.ImageIds);
            Assert.Equal(1, account.Credits);
            Assert.Empty(screen.Told);
        }

        [Fact]
        public async Task ThreadedPostThatFailsGivesTheCreditBackAndEndsTheRun()
        {
            Settings.UseThreadingForAdverts = true;
            var account = await LogIn(credits: 2);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);
            // Every request to the short-link host now throws as on a network error. The threaded
            // post must then return the credit and leave the original advert in place.
            Site.Unreachable.Add("link.marktplaats.nl");

            screen.PlaatsOmhoog.Execute(null);
            await Bumped(screen);

            Assert.Equal(2, account.Credits);
            Assert.Equal(fiets.Id, Assert.Single(Site.Adverts).Id);
        }

        [Fact]
        public async Task DeletingAsksFirstAndReloadsTheList()
        {
            var account = await LogIn();
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 0);
            var stoel = Site.AddAdvert(account, "Stoel", "Een stoel.", photos: 0);
            var screen = await LoadAndSelect(fiets, stoel);

            // With the answer "no" the delete stops at the question, so both adverts remain on the
            // site.
            Host.ConfirmAnswer = false;
            screen.VerwijderAdvertentie.Execute(null);
            Assert.Equal(2, Site.Adverts.Count);

            Host.ConfirmAnswer = true;
            screen.VerwijderAdvertentie.Execute(null);
            // The question counts the selected adverts, two here.
            Assert.Equal("Weet je zeker dat je de 2 geselecteerde advertenties wilt verwijderen?", Host.Messages.Last());
            Assert.Empty(Site.Adverts);
            await Until(() => !screen.Loading);
            Assert.Empty(screen.Advertenties);
        }

        [Fact]
        public async Task LocalPhotosAreDeletedAfterAskingAndAnAdvertOpens()
        {
            var account = await LogIn(donated: 500);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 1);
            var screen = await LoadAndSelect(fiets);
            // Waits until loading reports "Gereed", so the advert's local folder exists before the
            // test deletes it.
            await Until(() => screen.ProgressText == "Gereed");
            var folder = screen.SelectedAdvertentie.Folder;

            Host.ConfirmAnswer = false;
            // SelectedAdvertentie is cleared before the photo delete, yet the question still names
            // 'Fiets'. The command therefore does not need that property.
            screen.SelectedAdvertentie = null;
            screen.VerwijderAdvertentieFotos.Execute(null);
            Assert.Equal("De foto's op je apparaat van advertentie 'Fiets' worden verwijderd. Wil je doorgaan?", Host.Messages.Last());
            Assert.True(Directory.Exists(folder));

            Host.ConfirmAnswer = true;
            screen.VerwijderAdvertentieFotos.Execute(null);
            Assert.False(Directory.Exists(folder));

            screen.SelectedAdvertentie = screen.Advertenties.Single();
            screen.OpenAdvertentie.Execute(null);
            // The link is the short-link host followed by the advert's number, which is its id
            // without the leading 'm'.
            Assert.Equal(new Uri("http://link.marktplaats.nl/" + fiets.Number), Host.OpenedUrls.Single());
        }

        [Fact]
        public async Task PublicCallsOfTheAdvertsHandlerWork()
        {
            var account = await LogIn(credits: 1);
            var fiets = Site.AddAdvert(account, "Fiets", "Een fiets.", photos: 0);
            var screen = await LoadAndSelect();

            // The advert's JSON is passed HTML-encoded. The answer's itemId must name a new advert
            // on the site with the same title.
            var answer = await AdvertsHandler.PostAdvertJsonString(WebUtility(fiets.Data.ToString()));
            var copy = Site.FindAdvert((string)answer["itemId"]);
            Assert.Equal("Fiets", copy.Title);

            await AdvertsHandler.PostAdvertsArray();
            // The stored HuidigArray setting is a JSON object from "Title (id)" to id.
            var titles = JsonConvert.DeserializeObject<JObject>(CrossSettings.Current.GetValueOrDefault("HuidigArray", ""));
            Assert.Equal(fiets.Id, (string)titles[$"Fiets ({fiets.Id})"]);

            var advert = screen.Advertenties.Single();
            advert.AdvertFromApi = await WebsiteHandler.GetJsonObjectFromApiPage(advert.AdvertApiUrl);
            AdvertsHandler.SendAdvertToRefresher(advert);
            await Until(() => Site.ProcessedAdverts.Count == 1);
            Assert.Equal("Een fiets.", (string)Site.ProcessedAdverts[0].Advert["description"]);

            // The screen's list was loaded before the copy was posted, so deleting everything in
            // it removes only the original and leaves the copy.
            Assert.True(await AdvertsHandler.DeleteAdvertsExecute(new ObservableCollection<Advertentie>(screen.Advertenties), null));
            Assert.Equal(copy.Id, Assert.Single(Site.Adverts).Id);
        }

        /// <summary>
        /// The full type name is needed because this method's own name hides System.Net.WebUtility
        /// inside the class.
        /// </summary>
        private static string WebUtility(string json) => System.Net.WebUtility.HtmlEncode(json);
    }
}
