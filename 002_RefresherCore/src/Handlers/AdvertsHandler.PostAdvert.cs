/*
 * Reposts marketplace adverts and maintains their settings entry. PostAdvert takes the advert read
 * from the API, rebuilds it as a JObject and stores its real title and description on the
 * Advertentie. It then sends the copy through PostAdvertToApi. That method posts to the
 * advertisements endpoint and, when errors may be shown, opens a dialog and marks the source
 * advert as failed. UpdatePhotosWithExistingImages sends the existing photo URLs to the new
 * advert's images endpoint and reports progress. PostAdvertsArray saves a "title (id)" to id map
 * as JSON in the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RefresherCore.Classes;
using Acr.UserDialogs;
using Plugin.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using PCLStorage;
using Xamarin.Forms;
using HtmlAgilityPack;

namespace RefresherCore.Handlers
{
    /// <summary>
    /// Bevat methodes die met adverts te maken hebben.
    /// </summary>
    public static partial class AdvertsHandler
    {
        /// <summary>
        /// Updatet de bestaande foto's van een advert.
        /// </summary>
        private static async Task UpdatePhotosWithExistingImages(Advertentie advert, int maxAdverts, int advertProgress, IProgress<Tuple<Advertentie, Tuple<int, string>>> progress)
        {
            //Maak de array met nieuwe URL's.
            dynamic photos = new JObject();
            // With replaceAll true, the URL list is meant to replace the new advert's whole image
            // set.
            photos.replaceAll = true;
            photos.urls = new JArray();
            var photoUrls = await GetPhotoUrlsFromAdvert(advert);
            foreach (var photoUrl in photoUrls)
            {
                photos.urls.Add(photoUrl);
            }
            // The progress passed in is ignored here: photo processing is always reported at 85.
            advertProgress = 85;
            // The images request is only sent when at least one URL was found, and a refused one
            // leaves the result as it was. The advert is still marked Succeeded below when there
            // are none.
            if ((photos as JObject).SelectToken("urls").Count() > 0)
            {
                progress.Report(GetProgress(advert, maxAdverts, advertProgress, "Foto's verwerken"));
                var response = await WebsiteHandler.PostJsonObject($"https://api.marktplaats.nl/v1/advertisements/{advert.NewAdvertApiId}/images", photos);
                if (!response.IsSuccessStatusCode)
                    return;
            }
            advert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
        }

        /// <summary>
        /// Retourneert een geplaatste advertentie als JObject.
        /// </summary>
        private static async Task<JObject> PostAdvert(Advertentie advert)
        {
            // The API advert is turned into a JSON string and parsed again, so edits land on a
            // separate JObject.
            var source = ConvertToJsonAdvertString(advert.AdvertFromApi);
            var post = JsonConvert.DeserializeObject<JObject>(source);

            //Verstuur de advertentie naar de refresher API.
            SendAdvertToRefresher(advert, false);

            //Pas de advertentie aan.
            post["priceModel"].RemoveFields("shippingCosts");

            // The real title and description are kept on the advert. The posted copy gets a new
            // GUID string in each of these fields.
            advert.Title = post.SelectToken("title").ToString();
            post.SetToken("title", Guid.NewGuid().ToString());
            advert.Tekst = post.SelectToken("description").ToString();
            post.SetToken("description", Guid.NewGuid().ToString());

            return await PostAdvertToApi(post, advert, true);
        }

        /// <summary>
        /// Passing false means a failed post opens no dialog and leaves the source advert's result
        /// unchanged.
        /// </summary>
        private static async Task<JObject> PostAdvertToApiWithoutDialogs(JObject advertToPost, Advertentie sourceAdvertentie)
        {
            return await PostAdvertToApi(advertToPost, sourceAdvertentie, false);
        }

        /// <summary>
        /// Plaatst de advertentie naar de API.
        /// </summary>
        /// <returns>Retourneert de JSON van de geplaatste advertentie.</returns>
        private static async Task<JObject> PostAdvertToApi(JObject advertToPost, Advertentie sourceAdvertentie, bool showErrors = true)
        {
            var response = await WebsiteHandler.PostJsonObject("https://api.marktplaats.nl/v1/advertisements", advertToPost, null);
            // The reply body is parsed whether or not the post succeeded, so the caller always
            // gets the returned JSON.
            var json = JsonConvert.DeserializeObject<JObject>(response.ConvertToText());

            // Any "error" text anywhere in the reply counts as a failure. The dialog only opens
            // when showErrors is true.
            if (json.ToString().Contains("error") & showErrors)
            {
                var confirm = new ConfirmConfig().UseYesNo();
                confirm.Title = "Fout";
                confirm.SetMessage("Er is een fout opgetreden tijdens het plaatsen. Dit kan toeval zijn, maar ook iets structureels. Komt dit vaker voor, of denk je dat er iets structureels mis gaat? Maak dan een schermafdruk of foto van onderstaande melding en mail deze naar support@example.com, of stuur deze op via een messenger-bericht." + Environment.NewLine + Environment.NewLine + response.ToString());
                // No confirm handler is set, so the Yes/No dialog only informs the user.
                confirm.OnConfirm = null;
                CoreServices.DialogService.HandleDialog(confirm);
                // The failure and the raw reply are recorded only when a source advert was passed.
                if (sourceAdvertentie != null)
                {
                    sourceAdvertentie.AdvertUpdateResult.UpdateResult = UpdateResult.Failed;
                    sourceAdvertentie.AdvertUpdateResult.PostErrorMessage = response.ToString();
                }
            }
            return json;
        }

        /// <summary>
        /// Haalt alle adverts in Array op en slaat hun titels en ID's op in de instellingen.
        /// </summary>
        public async static Task PostAdvertsArray()
        {
            List<string> advertIds = WebsiteHandler.Instance.LoggedInUser.Adverts.Select(x => x.ItemId).ToList();

            var titlesToIds = new Dictionary<string, string>();
            foreach (var advertId in advertIds)
            {
                //Lookup de advertentie.
                var apiAdvert = await WebsiteHandler.GetJsonObjectFromApiPage(@"https://api.marktplaats.nl/v1/advertisements/" + advertId);
                //Voeg de advertentietitel en ID en object toe aan de Array.
                var titleWithId = string.Format("{0} ({1})", apiAdvert["title"], advertId);
                // Dictionary.Add throws on a duplicate key. Because each key includes the ID, for
                // example "Fiets (m123)", only a repeated ID can clash.
                titlesToIds.Add(titleWithId, advertId);
            }
            // The whole map replaces the earlier "HuidigArray" setting as one JSON object string.
            CrossSettings.Current.AddOrUpdateValue("HuidigArray", JsonConvert.SerializeObject(titlesToIds));
        }
    }
}
