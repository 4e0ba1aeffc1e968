/*
 * Holds three private steps of a partial static handler that re-posts adverts. ValidateAdvert
 * loads the old advert's successor and a fresh copy of the old advert from the API, compares their
 * fields, and both records the verdict in the old advert's AdvertUpdateResult and returns readable
 * messages. RetrieveNewAdvertLocation polls the new advert's website link until it answers OK or
 * the retries run out. UploadPhotos uploads every file in the advert's local folder, keeps the
 * responses in file order, and downgrades AdvertUpdateResult when uploads fail or no photos exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;
using HtmlAgilityPack;
using Newtonsoft.Json;
using PCLStorage;
using RefresherCore.Classes.Marktplaats;
using RefresherCore.Converters;
using RefresherCore.Helpers;
using Splat;
using Xamarin.Forms;

namespace RefresherCore.Handlers
{
    // ReSharper disable once InconsistentNaming
    public static partial class AdvertsHandler
    {
        /// <summary>
        /// Validates the advert.
        /// </summary>
        /// <param name="oldAdvert">The old advert.</param>
        /// <param name="postResult">The post result.</param>
        /// <returns></returns>
        private static async Task<List<string>> ValidateAdvert(Advertentie oldAdvert, AdvertentieNieuw postResult)
        {
            // Two API reads: newAdvert comes from GetNewAdvertFromApi on the old advert, while
            // retrievedAdvert is a fresh read by the old advert's ItemId; the parameter postResult
            // is not read.
            AdvertentieNieuw newAdvert = await oldAdvert.GetNewAdvertFromApi();
            AdvertentieNieuw retrievedAdvert = await Advertentie.GetAdvertFromApi(oldAdvert.ItemId);

            List<string> exceptionMessageList = new List<string>();

            // Old advert is now gone!
            if (retrievedAdvert.CategoryId == 0 && newAdvert.CategoryId > 0)
            {
                // A retrieved CategoryId of 0 alongside a positive new CategoryId counts as full
                // success, so no field comparison is done and an empty list is returned.
                oldAdvert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;

                return exceptionMessageList;
            }

            // Checks whether the AdvertPostResult object has a valid category, else something is wrong!
            if (newAdvert.CategoryId == 0)
            {
                // Here the new advert could not be loaded, so the single message carries no
                // advert-number header, unlike the messages assembled further down.
                exceptionMessageList.Add("Nieuwe advertentie voor " + retrievedAdvert.Title + " kon niet geladen worden.");
                oldAdvert.AdvertUpdateResult.UpdateResult = UpdateResult.ValidationFailed;

                return exceptionMessageList;
            }

            // UTF8 throws weird response contents, so it needs to be compared without elements that may give conversion issues
            string newAdvertDescription = retrievedAdvert.Description;
            string oldAdvertDescription = newAdvert.Description;

            // Descriptions are compared with every "<br/>" removed, so "a<br/>b" and "ab" count as
            // equal, while any other difference, even in whitespace, adds a message.
            if (!newAdvertDescription.Replace("<br/>", "").Equals(oldAdvertDescription.Replace("<br/>", "")))
                exceptionMessageList.Add("Omschrijving komt niet overeen");
            if (!retrievedAdvert.Title.Equals(newAdvert.Title))
                exceptionMessageList.Add("Titel komt niet overeen");
            // A changed price type is only reported when both the asking price and the minimal bid
            // differ; if either stayed the same, the change passes silently.
            if (!retrievedAdvert.PriceModel.ModelType.Equals(newAdvert.PriceModel.ModelType))
            {
                // Check on which was originally in place
                if (retrievedAdvert.PriceModel.AskingPrice != newAdvert.PriceModel.AskingPrice &&
                    retrievedAdvert.PriceModel.MinimalBid != newAdvert.PriceModel.MinimalBid)
                    exceptionMessageList.Add("Het prijstype " + retrievedAdvert.PriceModel.ModelType + "/" +
                                             newAdvert.PriceModel.ModelType + " komt niet overeen");
            }
            if (!retrievedAdvert.ShowOnMap.Equals(newAdvert.ShowOnMap))
                exceptionMessageList.Add("Tonen op kaart optie ongelijk");
            // Counts are compared only when both Properties are non-null; a null on the new side
            // adds a message, while a null only on the retrieved side adds none.
            if (retrievedAdvert.Properties != newAdvert.Properties)
            {
                if (newAdvert.Properties != null && retrievedAdvert.Properties != null &&
                    !retrievedAdvert.Properties.Count.Equals(newAdvert.Properties.Count))
                    exceptionMessageList.Add("Eigenschappen " + string.Join(",", retrievedAdvert.Properties) + "/" +
                                             string.Join(",", newAdvert.Properties) + " komen niet overeen");
                else if (newAdvert.Properties == null)
                    exceptionMessageList.Add("Eigenschappen van nieuwe advertentie zijn leeg");
            }
            if (retrievedAdvert.Delivery != newAdvert.Delivery)
                exceptionMessageList.Add("Verzendopties komt niet overeen");

            // Only the loss of all photos is flagged: old photos with no new ones; any other
            // change in the number of photos passes.
            if (retrievedAdvert.Embedded.MpAdvertisementImages.Embedded.MpAdvertisementImage.Count() > 0 &&
                newAdvert.Embedded.MpAdvertisementImages.Embedded.MpAdvertisementImage.Count() == 0)
                exceptionMessageList.Add("Er zijn geen foto's gekoppeld terwijl de oude advertentie dat wel heeft");

            if (exceptionMessageList.Count > 0)
            {
                // Inserting at index 0 makes the advert number and category name the first line,
                // ahead of the individual mismatch messages.
                exceptionMessageList.Insert(0, "Advertentienummer " + retrievedAdvert.ItemId + " in " + oldAdvert.CategoryName);
                oldAdvert.AdvertUpdateResult.UpdateResult = UpdateResult.ValidationFailed;
            }
            else
            {
                oldAdvert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
            }

            // Check whether our new post has the same information filled out. If not, we have an unknown issue!
            if (exceptionMessageList.Count > 0)
            {
                oldAdvert.AdvertUpdateResult.PostErrorMessage = string.Format("Het omhoogplaatsen van advertentie {0} is mislukt.\r\n\r\nMeldingen:\r\n{1}",
                    oldAdvert.Title, string.Join(Environment.NewLine, exceptionMessageList));
            }

            // An empty list always goes with UpdateResult.Succeeded, and a non-empty one with
            // ValidationFailed.
            return exceptionMessageList;
        }

        /// <summary>
        /// Retrieves the new advert location.
        /// </summary>
        /// <param name="newAdvert">The new advert.</param>
        /// <returns></returns>
        private static async Task<HttpResponseMessage> RetrieveNewAdvertLocation(AdvertentieNieuw newAdvert)
        {
            // The calling thread is blocked for four seconds before the first request, and for
            // three more before each retry.
            System.Threading.Tasks.Task.Delay(4000).Wait();

            // The new advert needs to be polled, little by little, to allow Marktplaats backend and caching systems to process the advert editing that just happened
            HttpResponseMessage response = await WebsiteHandler.Instance.Invoke(HttpMethod.Get, newAdvert.Links.MpAdvertisementWebsiteLink.Href, null);
            
            // At most 10 retries follow the first request, so the waits alone add up to 4 + 10 × 3
            // = 34 seconds in the worst case.
            int attemptCounter = 0;

            while (response.StatusCode != HttpStatusCode.OK && attemptCounter < 10)
            {
                System.Threading.Tasks.Task.Delay(3000).Wait();

                attemptCounter = attemptCounter + 1;

                // Refresh the URL that we are checking; a page that is not there yet does not end the retries
                await ("https://www.marktplaats.nl/plaats/" + newAdvert.ItemId + "/view").AllowAnyHttpStatus().GetStringAsync();

                // Periodically check new URL
                response = await WebsiteHandler.Instance.Invoke(HttpMethod.Get, newAdvert.Links.MpAdvertisementWebsiteLink.Href, null);
            } 

            // The last response is returned even if it is not OK, so callers must check its
            // StatusCode themselves.
            return response;
        }

        /// <summary>
        /// Uploads the photos.
        /// </summary>
        /// <param name="advert">The advert.</param>
        private static async Task UploadPhotos(Advertentie advert)
        {
            // If the folder is missing, no tasks are created and numberOfPhotos stays 0, which
            // ends in NoPhotosAttached below.
            ExistenceCheckResult folderExistence = await FileSystem.Current.LocalStorage.CheckExistsAsync(advert.Folder);

            List<Task<PhotoUploadResponse>> tasks = new List<Task<PhotoUploadResponse>>();
            int numberOfPhotos = 0;

            if (folderExistence == ExistenceCheckResult.FolderExists)
            {
                IFolder target = await FileSystem.Current.LocalStorage.GetFolderAsync(advert.Folder);

                // physical files list, to avoid doing it multiple times
                IList<IFile> files = await target.GetFilesAsync();

                // Name order is the fallback; it puts "10.jpg" before "2.jpg".
                IOrderedEnumerable<IFile> sortedFiles = files.OrderBy(file => file.Name);

                // When every file name without its extension parses as an integer, numeric order
                // replaces name order, so "2.jpg" comes before "10.jpg"; a single non-numeric name
                // keeps name order for all files.
                if (files.All( file => {
                    int tryIt;
                    return Int32.TryParse(Path.GetFileNameWithoutExtension(file.Path), out tryIt);
                    })) {
                    sortedFiles = files.OrderBy( file => Int32.Parse(Path.GetFileNameWithoutExtension(file.Path)));
                }

                numberOfPhotos = files.Count;
                int photoNumber = 0;

                // One token source is shared by every UploadPhoto call of this advert.
                CancellationTokenSource cts = new CancellationTokenSource();

                // tries to upload the photos in a semi synchronous way,
                // this to limit chances of being declined by a bad internet connection or other blockages
                foreach (IFile file in sortedFiles) {
                    // photoNumber is the zero-based position in sorted order; each task is
                    // collected here rather than awaited inside the loop.
                    tasks.Add(UploadPhoto(advert, cts, file, photoNumber++));
                }
            }

            // wait for all to complete before return
            await System.Threading.Tasks.Task.WhenAll(tasks);

            advert.UploadedPhotos.Clear();
            // Results are read in the order the tasks were added, so UploadedPhotos follows the
            // sorted file order, not completion order.
            advert.UploadedPhotos.AddRange(tasks.Select(item => item.Result).ToList());

            // Any invalid response, or a result count other than the file count, marks the advert
            // PhotoProcessingFailed; an earlier success state is left alone otherwise.
            if ( !advert.UploadedPhotos.All(result => result.Valid) || !(numberOfPhotos == advert.UploadedPhotos.Count)) {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.PhotoProcessingFailed;
            }

            // Zero photos, from an empty or missing folder, always ends as NoPhotosAttached, since
            // the check above passes trivially on an empty list.
            if (numberOfPhotos == 0) {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.NoPhotosAttached;
            }
        }
    }
}
