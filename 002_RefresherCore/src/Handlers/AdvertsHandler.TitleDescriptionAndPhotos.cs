/*
 * Posts ad JSON to the marketplace API, uploads an ad's cached photos and collects the returned
 * image ids and URLs as form values, patches the new ad's title and description with retries,
 * fetches an ad page by following its redirect, and deletes ads without showing a dialog.
 * GetPhotos reports progress through the supplied IProgress, adding three before each upload and
 * three more after each successful one. If any image fails, GetPhotos returns null once every
 * image has been tried, so callers must treat null as a failed photo set. The title and
 * description patches both address NewAdvertApiId, so that id must be set before
 * AdvertDescriptionAndTitleUpdated runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using RefresherCore.Classes;
using RefresherCore.Classes.Marktplaats;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using File = PCLStorage.File;

namespace RefresherCore.Handlers
{
    public static partial class AdvertsHandler
    {
        /// <summary>
        /// Decodes HTML entities in the input before parsing it as JSON, posts it, and returns the
        /// raw API response whether or not the parse below succeeds.
        /// </summary>
        public static async Task<JObject> PostAdvertJsonString(string advert)
        {
            var advertJson = JsonConvert.DeserializeObject<JObject>(Extensions.DecodeHTML(advert));
            var oldAdvert = new Advertentie();
            var newWebsiteJsonResult = await PostAdvertToApiWithoutDialogs(advertJson, oldAdvert);

            // A parse failure is recorded as an Exception result, with the raw response as its
            // message, rather than being thrown.
            try
            {
                oldAdvert.NewAdvert = AdvertentieNieuw.FromJson(newWebsiteJsonResult.ToString());
                oldAdvert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
            }
            catch
            {
                oldAdvert.AdvertUpdateResult.UpdateResult = UpdateResult.Exception;
                oldAdvert.AdvertUpdateResult.Message = newWebsiteJsonResult.ToString();
            }

            return newWebsiteJsonResult;
        }

        private static async Task<HttpValueCollection> GetPhotos(Advertentie advert, int maxAdverts, int currentProgress, IProgress<Tuple<Advertentie, Tuple<int, string>>> progress)
        {
            var images = new HttpValueCollection();
            var dictionary = new Dictionary<int, HttpValueCollection>();
            progress.Report(GetProgress(advert, maxAdverts, currentProgress, "Bezig met foto's"));
            bool imagesUploadedSuccesfully = true;
            // The user folder is checked once before the loop and waited on through Result; cached
            // files are used only when that folder exists and the user has local caching turned
            // on.
            var folderExists = PCLStorage.FileSystem.Current.LocalStorage.CheckExistsAsync(WebsiteHandler.Instance.LoggedInUser.GetUserDirectory).Result == ExistenceCheckResult.FolderExists;
            for (var index = 0; index < advert.ImageURLs.Count; index++)
            {
                var relativeFileToUpload = string.Empty;

                if (folderExists && LoginHandler.LoggedInUser.UseLocalCaching)
                {
                    relativeFileToUpload = advert.Folder;
                }

                var ext = GetFileExtension(advert.ImageURLs[index]);
                // Upload names are the hash of the item id, then the text from
                // GetImageNumberAsString for this index, then the extension.
                var fileName = advert.ItemId.GetHashCode();
                var photoParameters = new HttpValueCollection {{"name", $"{fileName}{advert.GetImageNumberAsString(index)}.{ext}"}};

                bool postWasDone = false;
                string uploadResult = "";
                currentProgress += 3;
                progress.Report(GetProgress(advert, maxAdverts, currentProgress, "Bezig met foto's"));

                // Without a cached path nothing is posted, so postWasDone stays false and this
                // image counts as failed.
                if (!string.IsNullOrEmpty(relativeFileToUpload))
                {
                    // The loop makes a single upload attempt; any exception is swallowed and
                    // leaves postWasDone false.
                    for (var j = 0; j < 1; j++)
                    {
                        try
                        {
                            var fileToReadFrom = (AdvertentiesViewModel as AdvertentiesViewModel).FileStreamForFile(Path.Combine($"{(AdvertentiesViewModel as AdvertentiesViewModel).TemporaryPath()}" + relativeFileToUpload));
                            uploadResult = await WebsiteHandler.Instance.HttpUploadFile("https://www.marktplaats.nl/syi/uploadImage.json", relativeFileToUpload, fileToReadFrom, "imageData", $"image/{ext}", photoParameters);
                            // An empty response string counts as a failed upload.
                            postWasDone = uploadResult != "";
                            if (postWasDone)
                            {
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (postWasDone)
                {
                    // The response is split on commas, and the fourth and fifth fields are read as
                    // key:value pairs. The part after each colon, stripped of quotes and
                    // whitespace, becomes the image id and the image URL.
                    var resultParts = uploadResult.Split(',');
                    if (resultParts.Count() > 4 && resultParts[3].Contains("id"))
                    {
                        var photo = Extensions.DecodeHTML(resultParts[3].Split(':')[1]);
                        var position = resultParts[4].Split(':')[1];

                        photo = photo.Replace("\"", "").Trim();
                        photoParameters = new HttpValueCollection {new HttpValue("images.ids", photo)};
                        position = position.Replace("\"", "").Trim();
                        photoParameters.Add(new HttpValue("images.urls", $"{position}"));
                        // Entries are keyed by image index so they can be added back in image
                        // order below.
                        dictionary.Add(index, photoParameters);
                    }
                    else
                    {
                        // An answer without the image id cannot be added, so the set counts as failed.
                        imagesUploadedSuccesfully = false;
                    }

                    currentProgress += 3;
                    progress.Report(GetProgress(advert, maxAdverts, currentProgress, "Bezig met foto's"));
                }
                else
                {
                    // One failed image marks the whole set as failed, but the remaining images are
                    // still attempted.
                    imagesUploadedSuccesfully = false;
                }
            }

            if (imagesUploadedSuccesfully == false)
            {
                return null;
            }

            // Walking the keys from 0 to Count-1 rebuilds the collection in image order: the ids
            // and urls for image 0, then for image 1, and so on.
            for (var i = 0; i < dictionary.Count(); i++)
            {
                var collection = dictionary[i];
                foreach (var t in collection)
                {
                    images.Add(t);
                }
            }

            return images;
        }

        /// <summary>
        /// Requests the location URL first and patches only if that response is non-null. It then
        /// tries up to 14 rounds, two seconds apart, and succeeds as soon as the title and the
        /// description both return 200 in the same round.
        /// </summary>
        private static async Task<bool> AdvertDescriptionAndTitleUpdated(string locationURL, Advertentie oldAdvert)
        {
            var response = await WebsiteHandler.Instance.Invoke(HttpMethod.Get, locationURL, null, HttpStatusCode.OK, "application/x-www-form-urlencoded");

            for (var i = 1; response != null && i < 15; i++)
            {
                var titleUpdated = await UpdateTitle(oldAdvert);
                var descriptionUpdated = await UpdateDescription(oldAdvert);

                if (titleUpdated && descriptionUpdated)
                {
                    return true;
                }

                Task.Delay(2000).Wait();
            }

            if (Debugger.IsAttached)
            {
                Debug.Assert(true);
            }

            return false;
        }

        /// <summary>
        /// Sends a replace operation on /description carrying the advert's Tekst. Only HTTP 200
        /// counts as success, so any other status, including other 2xx codes, is reported as a
        /// failure.
        /// </summary>
        private static async Task<bool> UpdateDescription(Advertentie oldAdvert)
        {
            var postBody = new JObject();

            postBody["op"] = "replace";
            postBody["path"] = "/description";
            postBody["value"] = oldAdvert.Tekst;
            var response = await WebsiteHandler.PatchJsonObject($"https://api.marktplaats.nl/v1/advertisements/{oldAdvert.NewAdvertApiId}", postBody);
            if (Debugger.IsAttached && response.StatusCode != HttpStatusCode.OK)
            {
                Debug.Assert(true);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Works like UpdateDescription but replaces /title with the advert's Title.
        /// </summary>
        private static async Task<bool> UpdateTitle(Advertentie oldAdvert)
        {
            var postBody = new JObject();

            postBody["op"] = "replace";
            postBody["path"] = "/title";
            postBody["value"] = oldAdvert.Title;
            var response = await WebsiteHandler.PatchJsonObject($"https://api.marktplaats.nl/v1/advertisements/{oldAdvert.NewAdvertApiId}", postBody);
            if (Debugger.IsAttached && response.StatusCode != HttpStatusCode.OK)
            {
                Debug.Assert(true);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Processes the page, then follows its Location header to fetch the HTML. The result is
        /// built from the HTML and the URL, and both stay empty when processing fails or there is
        /// no Location header; in those cases an error toast is shown for two seconds.
        /// </summary>
        private static async Task<HttpValue> GetAdvertPage(string advertPage)
        {
            var html = "";
            var url = "";
            var invokeResult = await WebsiteHandler.ProcessPage(advertPage);
            if (invokeResult != null)
            {
                if (invokeResult.Headers.Location != null)
                {
                    url = invokeResult.Headers.Location.AbsoluteUri;
                    html = await WebsiteHandler.GetPage(url);
                }
                else
                {
                    UserDialogs.Instance.ShowError($"Advertentie-locatie {advertPage} niet gevonden", 2000);
                }
            }
            else
            {
                UserDialogs.Instance.ShowError($"Advertentie-URL {advertPage} kon niet worden verwerkt", 2000);
            }

            return new HttpValue(html, url);
        }

        /// <summary>
        /// An empty id skips the call. Any other id is wrapped in an advert that carries only
        /// ItemId and is passed to DeleteAdvertExecute.
        /// </summary>
        public static async Task SilentDeleteAdvertExecute(string advertId)
        {
            if (advertId != "")
            {
                var advert = new Advertentie();
                advert.ItemId = advertId;
                await DeleteAdvertExecute(advert, null, 1, 1, false);
            }
        }
    }
}
