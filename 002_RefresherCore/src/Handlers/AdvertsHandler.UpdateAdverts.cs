/*
 * Re-lists a seller's adverts and checks their findability. UpdateAdverts handles the adverts one
 * at a time and passes each to UpdateAdvert. Before each advert it reloads credits, and it cancels
 * the shared token when credits run out or an update throws. UpdateAdvertWithoutApi scrapes the
 * advert page into form attributes and photos, posts them as a new advert, then restores the title
 * and description through the redirect URL. ProcessAdvertHealth sends one findability request for
 * all adverts and attaches the matching health records. UpdateStatus sends a single JSON replace
 * operation on an advert's status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RefresherCore.Classes;
using RefresherCore.Classes.Marktplaats;
using RefresherCore.Helpers;
using Xamarin.Forms;
using static System.String;

namespace RefresherCore.Handlers
{
    public static partial class AdvertsHandler
    {
        /// <summary>
        /// Each call HTML-decodes titles in place, so calling it again decodes the titles a second
        /// time. Adverts with no matching record keep their earlier AdvertHealth.
        /// </summary>
        [DebuggerStepThrough]
        private static async Task ProcessAdvertHealth(ObservableCollection<Advertentie> adverts)
        {
            dynamic findabilityData = new JArray();
            foreach (var advert in adverts)
            {
                advert.Title = advert.Title.DecodeHTML();
                // Each entry is an object with itemId and categoryId. The lookup below must use
                // the same FindAbilityAdvertId form, or no records will match.
                dynamic val = new JObject();
                val.itemId = advert.FindAbilityAdvertId();
                val.categoryId = advert.CategoryId;
                findabilityData.Add(val);
            }
            var response =
                await
                    "https://www.marktplaats.nl/my-account/sell/findability.json".EnableCookies()
                        .SetDefaultHeaders()
                        .PostJsonAsync((JArray)findabilityData);
            var result = response.ConvertToText();
            var adverthealth = JsonConvert.DeserializeObject<ObservableCollection<AdvertentieHealth>>(result);

            foreach (var advert in adverts)
            {
                var healthRecords = adverthealth.Where(x => x.itemId == advert.FindAbilityAdvertId());

                // Only the first record per itemId is attached, so duplicate records in the
                // response are ignored.
                if (healthRecords.Count() > 0)
                    advert.AdvertHealth = healthRecords.First();
            }
        }

        /// <summary>
        /// The counter i starts at 1 and is passed as the advert number. For example, the third of
        /// five adverts is reported as 3 of 5. Adverts after a stop keep whatever result they held
        /// before.
        /// </summary>
        [DebuggerStepThrough]
        public static async Task UpdateAdverts(List<Advertentie> list,
            IProgress<Tuple<Advertentie, Tuple<int, string>>> progress, CancellationTokenSource cancelToken)
        {
            LoginHandler.ThrowExceptionIfOffline();

            CreditsHandler.ReloadCredits();

            int i = 1;
            foreach (var advert in list)
            {
                // Credits are reloaded inside the loop so OutOfCredits is checked against fresh
                // state, not the value from before the loop.
                CreditsHandler.ReloadCredits();

                // The result is written to the advert's own AdvertUpdateResult, the advert is
                // reported, and the loop ends after the token is cancelled.
                if (CreditsHandler.OutOfCredits)
                {
                    advert.AdvertUpdateResult.UpdateResult = UpdateResult.OutOfCredits;
                    advert.AdvertUpdateResult.Message = "Er zijn onvoldoende credits";
                    cancelToken.Cancel();
                    AdvertUpdated?.Invoke(advert, cancelToken);
                    break;
                }
                try
                {
                    await UpdateAdvert(advert, progress, i++, list.Count, cancelToken);
                    // With threading off, the result is processed here and AdvertUpdated is
                    // raised. With threading on, only full progress is reported.
                    if (!Helpers.Settings.UseThreadingForAdverts)
                    {
                        ProcessUpdateResult(advert, progress, list.Count);
                        AdvertUpdated?.Invoke(advert, cancelToken);
                    }
                    else
                    {
                        progress?.Report(GetProgress(advert, list.Count, 100, string.Empty));
                    }
                }
                catch (Exception ex)
                {
                    advert.AdvertUpdateResult.UpdateResult = UpdateResult.Exception;
                    advert.AdvertUpdateResult.Message = ex.Message.RemoveUrls();
                    cancelToken.Cancel();
                }
            }
        }

        /// <summary>
        /// The steps run in this order: load the page, check the body, collect attributes, process
        /// photos, add costs, price, seller and zipcode, then post. Reported progress goes 1, 15,
        /// 75, 90 and 100.
        /// </summary>
        [DebuggerStepThrough]
        private static async Task UpdateAdvertWithoutApi(Advertentie advert,
            IProgress<Tuple<Advertentie, Tuple<int, string>>> progress, int maxProgress = 100, int advertNumber = 1,
            int maxAdverts = 1)
        {
            var updated = false;
            var progressNr = 1;
            // Key holds the page HTML. Value holds the page URL, which is used later to pick
            // cookies for the zipcode.
            var advertPage = await GetAdvertPage(advert.AdvertUrl);

            var doc = new HtmlDocument();

            doc.LoadHtml(advertPage.Key);

            var body = doc.DocumentNode.Descendants("body").FirstOrDefault();

            // A page without a body element stops the update before anything is posted.
            if (body == null)
            {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.CouldNotLoadAdvert;
                progress.Report(GetProgress(advert, maxAdverts, progressNr,
                    $"Advertentie {advert.ItemId} kon niet worden geladen"));
                return;
            }

            var data = new AdvertDataToPost(advert);
            var titleData = new AdvertTitleDataToPost();
            progressNr = 15;

            progress.Report(GetProgress(advert, maxAdverts, progressNr, "Bezig met basis gegevens inladen"));
            // Only the value is taken from the page; the key comes from the defaults in
            // AdvertTitleDataToPost.
            titleData.Description = new HttpValue(titleData.Description.Key, GetAdvertDescription(doc));
            data.AdvertisementAttributes.Add(GetForeignLocation(doc));
            data.AdvertisementAttributes.Add(GetShowOnMap(doc));
            data.AdvertisementAttributes.Add(GetPhoneNumber(doc));

            progressNr = 18;
            titleData.Title = new HttpValue(titleData.Title.Key, GetAdvertTitle(doc));
            progressNr = 19;
            data.AdvertisementAttributes.AddRange(GetMultiSelectOptions(doc));
            data.AdvertisementAttributes.AddRange(GetAttributesContainingUnits(doc));
            advert.ImageURLs = GetImageLinks(doc);

            // A null result from GetPhotos counts as failure. The advert is marked
            // PhotoProcessingFailed and 100 progress is reported so the next advert can start.
            var photos = GetPhotos(advert, maxAdverts, progressNr, progress);
            if (photos == null)
            {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.PhotoProcessingFailed;
                advert.AdvertUpdateResult.Message =
                    $"Het omhoogplaatsen van advertentie {advert.Title} is mislukt, probeer deze nogmaals. Indien meerdere advertenties geselecteerd waren, zullen deze nu geprobeerd worden om omhoog te plaatsen";
                progress.Report(GetProgress(advert, maxAdverts, 100, "Omhoogplaatsen mislukt!"));
                return;
            }

            // The photo task is awaited here, so photo attributes follow the attributes collected
            // earlier.
            data.AdvertisementAttributes.AddRange(await photos);
            progressNr = 75;
            progress.Report(GetProgress(advert, maxAdverts, progressNr, "Bezig met verwerken (verzend)kosten"));
            data.AdvertisementAttributes.AddRange(GetDeliveryAttributes(doc));
            data.AdvertisementAttributes.AddRange(GetPaypalAttributes(doc));

            data.AdvertisementAttributes.AddRange(GetDynamicAdvertAttributes(doc));

            data.AdvertisementAttributes.AddRange(GetPriceAttributes(doc));

            progress.Report(GetProgress(advert, maxAdverts, progressNr, "Bezig met vullen nieuwe advertentie"));
            data.AdvertisementAttributes.Add(GetSellerName(doc));
            // The zipcode step also receives the shared cookie container's cookies for the advert
            // page URL.
            data.AdvertisementAttributes.Add(GetZipcode(doc,
                WebsiteHandler.Instance.Cookies.GetCookies(new Uri(advertPage.Value))));

            var bucketPart = "bucket=50&";
            var attributes = "";
            doc.LoadHtml(attributes);
            progressNr = 90;

            progress.Report(GetProgress(advert, maxAdverts, progressNr, "Bezig met plaatsen advertentie"));
            // Stops before posting whenever CanUpdateAdvert returns true.
            if (CanUpdateAdvert(advert, progress)) return;
            // The attribute collection's string form is sent as a form-urlencoded body.
            var content = new StringContent(data.AdvertisementAttributes.ToString());
            content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded");
            var response =
                await
                    WebsiteHandler.Instance.Invoke(HttpMethod.Post,
                        "https://www.marktplaats.nl/syi/plaatsAdvertentie.html/m/save.html", content);

            // A Location header is taken as the new advert's page and triggers the title and
            // description restore. Without it, ProcessUpdateResult still runs.
            if (response?.Headers.Location != null)
            {
                updated = await UpdateDescriptionAndTitle(advert, response.Headers.Location.AbsoluteUri);
            }
            AdvertsHandler.ProcessUpdateResult(advert, progress, maxAdverts);
        }

        /// <summary>
        /// Returns true only for 200 OK, so any other success code counts as failure.
        /// </summary>
        [DebuggerStepThrough]
        private static async Task<bool> UpdateStatus(Advertentie advert, string status)
        {
            var statusPatch = new JObject();
            statusPatch["op"] = "replace";
            statusPatch["path"] = "status";
            statusPatch["value"] = status;
            var result = await WebsiteHandler.PatchJsonObject("https://api.marktplaats.nl/v1/advertisements/" + advert.ItemId,
                statusPatch);
            if (Debugger.IsAttached && result.StatusCode != HttpStatusCode.OK)
            {
                Debug.Assert(true);
            }
            return result.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Blocks the calling thread for Settings.Pauze seconds before checking; for example, 5
        /// gives 5000 ms. When the check passes, the old ItemId is mapped to NewAdvertId in the
        /// local cache.
        /// </summary>
        [DebuggerStepThrough]
        private static async Task<bool> UpdateDescriptionAndTitle(Advertentie advert, string advertUrl)
        {
            var succeed = false;

            Task.Delay(Settings.Pauze * 1000).Wait();

            if (await AdvertsHandler.AdvertDescriptionAndTitleUpdated(advertUrl, advert))
            {
                AdvertsHandler.UpdateLocalCache(advert.ItemId.ToString(), advert.NewAdvertId);
                succeed = true;
            }
            return succeed;
        }
    }
}
