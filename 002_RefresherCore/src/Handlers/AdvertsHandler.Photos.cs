/*
 * Keeps a listing's photos and details current on the marketplace by uploading image files with
 * retries, collecting the listing's existing image URLs, posting its edit form, and patching its
 * price model before its description and title. All steps report through the shared
 * advert.AdvertUpdateResult. Each step first sets a failure value there and changes it to
 * Succeeded only when the step completes. Photo uploads for one advert share a
 * CancellationTokenSource, so a size rejection on one file stops the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RefresherCore.Classes.Marktplaats;
using Splat;
using PCLStorage;
using FileAccess = PCLStorage.FileAccess;

namespace RefresherCore.Handlers
{
    public static partial class AdvertsHandler
    {
        #region PHOTO UPLOAD

        /// <summary>
        /// Retries by calling itself, counting attempts from 0 and adding one just before each
        /// post. If _maxAttempts is 3 and every post returns an invalid response, the posts run
        /// with attempt 1, 2, 3 and 4, and the fourth result is returned as it is.
        /// </summary>
        private static async Task<PhotoUploadResponse> UploadPhoto(Advertentie advert, System.Threading.CancellationTokenSource photosTask, IFile file, int fileNumber, int attempt = 0)
        {
            var photouploadresp = new PhotoUploadResponse();
            // Once another upload has marked this advert as failed, nothing more is sent and an
            // empty response comes back.
            if (advert.AdvertUpdateResult.UpdateResult == UpdateResult.PhotoProcessingFailed) return photouploadresp;
            try
            {
                if (photosTask.IsCancellationRequested) return photouploadresp;
                var stream = await file.OpenAsync(FileAccess.Read);
                HttpResponseMessage photosResponse;
                attempt++;

                using (stream)
                {
                    photosResponse =
                        await "https://www.marktplaats.nl/plaats/api/v1/images/upload"
                            .EnableCookies()
                            .AllowAnyHttpStatus()
                            .SetDefaultHeaders()
                            .WithHeader("Accept", "*/*")
                            .WithHeader("referer", "https://www.marktplaats.nl/plaats/m1399409138/edit")
                            .PostMultipartAsync(
                                mp => mp.AddFile("files[]", stream, "Image.jpg", "image/jpeg"));
                }

                // A request that completes after cancellation has its reply discarded.
                if (photosTask.IsCancellationRequested) return photouploadresp;

                // A 413 marks the whole advert as failed and cancels the shared source so sibling
                // uploads stop. The throw lands in the catch below, and the cancellation check
                // further down then returns without a retry.
                if (photosResponse.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                {
                    advert.AdvertUpdateResult.UpdateResult = UpdateResult.PhotoProcessingFailed;
                    advert.AdvertUpdateResult.PostErrorMessage = $"Bron foto kan niet geüpload worden. Gebeurd dit vaker? Dan zijn de foto's misschien te groot. Foto {file.Name} mislukte";
                    advert.AdvertUpdateResult.Message = $"Bron foto kan niet geüpload worden. Gebeurd dit vaker? Dan zijn de foto's misschien te groot. Foto {file.Name} mislukte";
                    photosTask.Cancel();
                    throw new HttpRequestException(advert.AdvertUpdateResult.PostErrorMessage);
                }
                // A 500 gives a fresh response instead of being parsed, so it is retried like any
                // other invalid reply.
                if (photosResponse.StatusCode == HttpStatusCode.InternalServerError) // bron foto invalid
                {
                    photouploadresp = new PhotoUploadResponse();
                }
                else
                {
                    photouploadresp = PhotoUploadResponse.FromJson(photosResponse.ConvertToText());
                }
            }
            catch
            {
                photouploadresp = new PhotoUploadResponse();
            }
            // Every path that reaches here tags the response with its file number, including
            // failed ones, so the caller can match results to files.
            photouploadresp.PhotoNumber = fileNumber;
            // Attempts run out or cancellation ends the loop before validity is checked.
            if (attempt > _maxAttempts || photosTask.IsCancellationRequested) return photouploadresp;
            if (!photouploadresp.Valid) return await UploadPhoto(advert, photosTask, file, fileNumber, attempt);
            return photouploadresp;
        }

        #endregion

        #region PHOTO UPDATE

        /// <summary>
        /// Reads the listing's embedded image list and keeps only images that have an xlarge entry.
        /// Each xlarge href is rewritten in place to the URL returned by
        /// ChangeXLImageUrlToOriginal, and those href tokens are returned. A missing image list
        /// gives an empty result.
        /// </summary>
        private static async Task<List<JToken>> GetPhotoUrlsFromAdvert(Advertentie advert)
        {
            var retListOfJtokens = new List<JToken>();

            var adv = await WebsiteHandler.GetJsonObjectFromApiPage(advert.AdvertImagesApiUrl);
            var advertImagesJToken = adv.SelectToken("_embedded.mp:advertisement-image");
            if (advertImagesJToken != null)
                foreach (var advertImageJToken in advertImagesJToken)
                {
                    var imageUrlJToken = advertImageJToken.SelectToken("xlarge");
                    if (imageUrlJToken != null)
                    {
                        var origImageUrlJValue = imageUrlJToken.SelectToken("href") as JValue;
                        origImageUrlJValue.Value = ChangeXLImageUrlToOriginal(origImageUrlJValue.Value.ToString());

                        retListOfJtokens.Add(imageUrlJToken.SelectToken("href"));
                    }
                }

            return retListOfJtokens;
        }

        private static async Task UpdatePhotos(Advertentie advert, int maxAdverts, int advertProgress,
            IProgress<Tuple<Advertentie, Tuple<int, string>>> progress)
        {
            // Stays as the result unless the chosen branch sets Succeeded.
            advert.AdvertUpdateResult.UpdateResult = UpdateResult.PhotoProcessingFailed;
            if (advert.HasUploadedLocalPhotos)
                await UpdateUsingUploadedPhotos(advert, maxAdverts, advertProgress, progress);
            else
                await UpdatePhotosWithExistingImages(advert, maxAdverts, advertProgress, progress);
        }

        private static async Task UpdateUsingUploadedPhotos(Advertentie advert, int maxAdverts, int advertProgress,
            IProgress<Tuple<Advertentie, Tuple<int, string>>> progress)
        {
            // Posts the stored form fields to the edit page of NewAdvertId. AllowAnyHttpStatus
            // keeps error codes from throwing, and Succeeded is set only when the page accepted them.
            var postResult = await $"https://www.marktplaats.nl/plaats/{advert.NewAdvertId}/edit"
                .AllowAnyHttpStatus()
                .PostAsync(new FormUrlEncodedContent(advert.PostDataForEditPage));

            if (postResult.IsSuccessStatusCode)
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
        }

        private static async Task<bool> RefreshAllAttributes(Advertentie advert)
        {
            advert.AdvertUpdateResult.UpdateResult = UpdateResult.CouldNotUpdateDescription;
            var priceModel = advert.AdvertFromApi.SelectToken("priceModel");

            var advertentieNieuw = await Advertentie.GetAdvertFromApi(advert.ItemId);
            var ops = new List<JObject>();
            // Turns each priceModel child into a JSON Patch add operation. Path is taken from the
            // document root, so a child at priceModel.askingPrice becomes
            // "/priceModel/askingPrice", with the child's value as the value.
            foreach (var item in priceModel.Children())
            {
                var operation = new JObject();
                operation["op"] = "add";
                operation["path"] = "/" + item.Path.Replace(".", "/");
                operation["value"] = item.First;
                ops.Add(operation);
            }
            // patch the advert
            var patchResult = await WebsiteHandler.PatchJsonObject("https://api.marktplaats.nl/v1/advertisements/" + advert.NewAdvertApiId, ops);
            if (Debugger.IsAttached && patchResult.StatusCode != HttpStatusCode.OK)
            {
                Debug.Assert(true);
            }

            // Description and title are both updated before either result is checked. If either
            // fails, the advert is marked CouldNotUpdateDescription.
            var descriptionUpdated = await UpdateDescription(advert);
            var titleUpdated = await UpdateTitle(advert);
            if (!descriptionUpdated || !titleUpdated)
            {
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.CouldNotUpdateDescription;
                return false;
            }
            else
            {
                // When both text updates worked, success depends only on the patch returning
                // exactly 200. Any other code, including other 2xx codes, returns false and leaves
                // CouldNotUpdateDescription in place.
                var patched = patchResult.StatusCode == HttpStatusCode.OK;
                if (patched)
                    advert.AdvertUpdateResult.UpdateResult = UpdateResult.Succeeded;
                return patched;
            }
        }

        #endregion
    }
}
