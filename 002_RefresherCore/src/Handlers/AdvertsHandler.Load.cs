/*
 * Loads the signed-in user's active adverts from the marketplace and reports progress along the
 * way. LoadAdverts first checks that the device is online and the user is logged on, then
 * GetAdverts fetches the adverts batch by batch. ProcessAdvertHealth then checks each advert's
 * status, and DownloadImages saves photos per advert. Progress values climb from 5 through the 30s
 * while fetching, to the 30–100 range during photo downloads, ending at 100.
 */
namespace RefresherCore.Handlers
{
    using Flurl.Http;
    using HtmlAgilityPack;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// Handles the retrieving and updating of the adverts on the marktplaats webpage
    /// </summary>
    public static partial class AdvertsHandler
    {
        #region Public Methods
        /// <summary>
        /// Loads the advertisements of the logged in user
        /// </summary>
        /// <param name="progress">Progress from 1-100 and status</param>
        /// <exception cref="OfflineException">Device is offline</exception>
        /// <returns>An observable collection of advertisements</returns>
        public static async Task<ObservableCollection<Advertentie>> LoadAdverts(IProgress<Tuple<int, string>> progress)
        {
            LoginHandler.ThrowExceptionIfOffline();

            // A user who is not logged on gets an empty collection rather than an exception, so
            // callers must handle an empty result.
            if (!WebsiteHandler.Instance.LoggedInUser.LoggedOn)
                return new ObservableCollection<Advertentie>();

            progress.Report(new Tuple<int, string>(5, "Gebruiker ingelogd, bezig met laden advertenties..."));

            int batch = 1;

            progress.Report(new Tuple<int, string>(30, "Bezig met ophalen advertenties"));
            ObservableCollection<Advertentie> adverts = await GetAdverts(progress, batch);

            // batch is passed to GetAdverts by value, so it is still 1 here and this reports 31
            // regardless of how many batches were fetched.
            progress.Report(new Tuple<int, string>(30 + batch, "Bezig met verwerken advertentie-status"));
            await ProcessAdvertHealth(adverts);

            await ProcessAdvertInformation(adverts, progress);
            progress.Report(new Tuple<int, string>(100, "Gereed"));
            // Wraps the processed adverts in a fresh collection before handing them back.
            return new ObservableCollection<Advertentie>(adverts);
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Retrieves the currently active adverts from the server recursively
        /// </summary>
        /// <param name="progress">Download progress</param>
        /// <param name="batch">Number of the batch to download (300 adverts per batch)</param>
        /// <returns>Collection of all advertisements</returns>
        private static async Task<ObservableCollection<Advertentie>> GetAdverts(IProgress<Tuple<int, string>> progress, int batch = 1)
        {
            // The server is asked for 300 adverts per batch, numbered from 1.
            var result = await $"https://www.marktplaats.nl/my-account/sell/getItems.json?batchNumber={batch.ToString()}&batchSize=300"
                                .GetAsync();
                // A failed request ends the recursion with an empty tail, so batches fetched
                // before the failure are still returned.
                if (result.IsSuccessStatusCode)
                {
                    var adverts = new ObservableCollection<Advertentie>(Advertentie.FromJson(result.ConvertToText()));
                    progress.Report(new Tuple<int, string>(30 + batch, "Bezig met verwerken advertenties"));
                    // An empty batch stops the recursion, and each non-empty batch recurses once
                    // more, so one request is made per batch plus a final empty one.
                    if (adverts.Count > 0)
                    {
                        var nextBatch = await GetAdverts(progress, ++batch);
                        // Current batch comes first, so adverts keep server order across batches.
                        return new ObservableCollection<Advertentie>(adverts.Concat(nextBatch));
                    }
                }                               

            return new ObservableCollection<Advertentie>();
        }

        /// <summary>
        /// Processes the information of each advert by downloading its images
        /// </summary>
        /// <param name="adverts">Advertisements which need to be processed</param>
        /// <param name="progress">Download progress</param>
        private static async Task ProcessAdvertInformation(ObservableCollection<Advertentie> adverts, IProgress<Tuple<int, string>> progress) => await DownloadImages(adverts, progress);

        /// <summary>
        /// Downloads the images of all adverts when the user is allowed to process images
        /// </summary>
        /// <param name="adverts">Advertisements whose images are downloaded</param>
        /// <param name="progress">Download progress</param>
        private static async Task DownloadImages(ObservableCollection<Advertentie> adverts, IProgress<Tuple<int, string>> progress)
        {
            // When the user may not process images, nothing is downloaded and progress stays where
            // the status step left it.
            if (WebsiteHandler.Instance.LoggedInUser.CanProcessImages)
            {
                int advertNr = 1;
                foreach (var advert in adverts)
                {
                    // Integer arithmetic multiplies before dividing: advert 3 of 4 gives 30 + 210
                    // / 4 = 30 + 52 = 82, and the last advert always gives 100. With no adverts
                    // the loop never runs, so Count is never a zero divisor.
                    progress.Report(new Tuple<int, string>(30 + 70 * advertNr / adverts.Count, $"Bezig met foto's ophalen advertentie {advertNr}/{adverts.Count}"));
                    await DownloadImages(advert);
                    advertNr++;
                }
            }
        }
        /// <summary>
        /// Downloads the advertisement images
        /// </summary>
        /// <param name="advert">Advertisement to check</param>
        private static async Task DownloadImages(Advertentie advert)
        {
            // Photos are fetched only when the user's root folder or this advert's folder is
            // missing.
            if (!await WebsiteHandler.Instance.LoggedInUser.RootFolderExists() || !await advert.LocalFolderExists())
            {
                advert.CreateLocalFolder();

                var urls = await GetPhotoUrlsFromAdvert(advert);
                // Image numbering starts at 1 and follows the order of the photo URLs.
                int index = 1;
                foreach (var photoUrl in urls)
                {
                    // The extension comes from each photo's URL, so files keep their original
                    // type.
                    var extension = GetFileExtension(new System.Uri(photoUrl.ToString()));
                    (AdvertentiesViewModel as AdvertentiesViewModel).WriteByteArrayToFile(advert.Folder, advert.GetImageNumberAsString(index), extension,
                       await WebsiteHandler.Instance.DownloadFile(new Uri(photoUrl.ToString())));
                    index++;
                }
            }
        }

		#endregion Private Methods
	}
}
