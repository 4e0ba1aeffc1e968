/*
 * Re-posts one advert. UpdateAdvert loads the advert's API data, checks price and location,
 * uploads photos, optionally deletes the old advert, counts one credit and hands off to
 * PostAdvertsAsync. PostAdvertsAsync posts a copy and retries until its location answers 200, then
 * CopyAdvertAttributesAndValidate copies the details and validates the copy. All three read and
 * write the outcome on advert.AdvertUpdateResult, and progress is reported at 1, 30, 70 and 100
 * percent. When Settings.UseThreadingForAdverts is set, posting is started without being awaited,
 * so the caller sees 100% before the post completes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json.Linq;
using RefresherCore.Helpers;
using Xamarin.Forms;

namespace RefresherCore.Handlers
{
    public static partial class AdvertsHandler
    {
        #region AdvertManagement

        #region PublicMethods

        private static async Task UpdateAdvert(Advertentie advert,
            IProgress<Tuple<Advertentie, Tuple<int, string>>> progress, int advertNumber = 1, int maxAdverts = 1,
            CancellationTokenSource cancelToken = null)
        {
            advert.UpdateNumber = advertNumber;
            // Starts at 1 rather than 0, so the first report already shows some progress.
            var advertProgress = 1;

            // Cache images
            var cacheImages = DownloadImages(advert);

            progress?.Report(GetProgress(advert, maxAdverts, advertProgress, "Bezig met controleren van advertentie-link"));

            // The API data is fetched before the price and location checks below are run.
            advert.AdvertFromApi = await WebsiteHandler.GetJsonObjectFromApiPage(advert.AdvertApiUrl);

            var advertError = CheckPriceOptions(advert);
            FixLocationInformation(advert);

            advert.AdvertUpdateResult.Message = advert.ErrorMessage + advertError;

            // Any text in ErrorMessage stops the update, and Message is then replaced by
            // ErrorMessage alone, dropping the combined text set just above.
            if (advert.ErrorMessage != string.Empty)
            {
                advert.AdvertUpdateResult.Message = advert.ErrorMessage;
                progress?.Report(GetProgress(advert, maxAdverts, advertProgress, advert.ErrorMessage));
            }
            else
            {
                // If CanUpdateAdvert returns false, the method returns early with no final
                // progress report.
                if (CanUpdateAdvert(advert, progress))
                {
                    try
                    {
                        advertProgress = 30;
                        progress?.Report(GetProgress(advert, maxAdverts, advertProgress, "Bezig met plaatsen advertentie"));

                        // The image download started at the top runs alongside the API call and
                        // checks, and is awaited only here, just before the photos are uploaded.
                        await cacheImages;

                        await UploadPhotos(advert);

                        // On a photo failure the method returns before any credit is counted or
                        // the old advert is deleted.
                        if (advert.AdvertUpdateResult.UpdateResult != UpdateResult.PhotoProcessingFailed)
                        {
                            if (advert.DeleteBeforeRefreshing)
                            {
                                await SilentDeleteAdvertExecute(advert.ItemId);
                                Task.Delay(1500).Wait();
                            }

                            // One credit is counted here, and every later failure path passes -1
                            // to give it back.
                            await CreditsHandler.AdvertsUpdated(1);

                            advert.AdvertUpdateResult.WaitingForAdvertOnlineStatus = true;

                            // Threaded mode allows 25 post attempts and does not await them, while
                            // sequential mode allows 2 and waits for the result. A threaded post
                            // that throws is cleaned up as the catch below does, since nothing
                            // awaits it.
                            if (Settings.UseThreadingForAdverts)
                            {
                                PostAdvertsAsync(advert, 25, maxAdverts, progress, cancelToken).ContinueWith(async post =>
                                {
                                    advert.AdvertUpdateResult.UpdateResult = UpdateResult.Failed;
                                    await SilentDeleteAdvertExecute(advert.NewAdvertId);
                                    await CreditsHandler.AdvertsUpdated(-1);
                                    AdvertUpdated?.Invoke(advert, cancelToken);
                                }, TaskContinuationOptions.OnlyOnFaulted);
                            }
                            else
                            {
                                await PostAdvertsAsync(advert, 2, maxAdverts, progress, cancelToken);
                            }
                        }
                        else return;
                    }
                    catch (Exception ex)
                    {
                        // Marks the update as failed, removes any copy already posted under
                        // NewAdvertId, returns the credit and raises AdvertUpdated, then rethrows
                        // with RemoveUrls applied to the message.
                        advert.AdvertUpdateResult.UpdateResult = UpdateResult.Failed;
                        await SilentDeleteAdvertExecute(advert.NewAdvertId);
                        await CreditsHandler.AdvertsUpdated(-1);
                        AdvertUpdated?.Invoke(advert, cancelToken);

                        throw new Exception(
                            "Er is een fout opgetreden tijdens het daadwerkelijk plaatsen, komt deze vaker voor, meld deze dan a.u.b." +
                            Environment.NewLine + Environment.NewLine + "Fout: " + ex.Message.RemoveUrls());
                    }
                }
                else return;
            }

            // In sequential mode posting has already finished, so the result can be processed
            // here, while in threaded mode it may still be running.
            if (!Settings.UseThreadingForAdverts)
            {
                ProcessUpdateResult(advert, progress, maxAdverts);
            }
            else
            {
                // Needed for single update to return status 100%
                progress?.Report(GetProgress(advert, maxAdverts, 100, string.Empty));
            }
        }

        private static async Task PostAdvertsAsync(Advertentie advert, int maxRetries, int maxAdverts, IProgress<Tuple<Advertentie, Tuple<int, string>>> progress,
            CancellationTokenSource cancelToken)
        {
            // Starts as a non-200 status so the failure branch runs if no attempt gets a 200. For
            // example, with maxRetries 2 and both location checks returning 404, the result
            // becomes CouldNotUpdateDescription.
            var retval = new HttpResponseMessage(HttpStatusCode.ExpectationFailed);

            var postProgress = 70;

            for (var i = 0; i < maxRetries; i++)
            {
                var result = await PostAdvert(advert);

                // Store Root Advert value on placeholder advert
                LinkNewAdvertToOldAdvert(result, advert);

                // A refused post gives its credit back and ends here, keeping the site's message.
                if (advert.AdvertUpdateResult.UpdateResult == UpdateResult.Failed)
                {
                    await CreditsHandler.AdvertsUpdated(-1);
                    if (Settings.UseThreadingForAdverts)
                        AdvertUpdated?.Invoke(advert, cancelToken);
                    return;
                }

                if (advert.AdvertUpdateResult.UpdateResult == UpdateResult.Succeeded)
                {
                    retval = await RetrieveNewAdvertLocation(advert.NewAdvert);

                    // A 200 means the new copy is online. The loop stops only if the result is
                    // still Succeeded after any photo update; otherwise that copy is removed before
                    // it posts again.
                    if (retval.StatusCode == HttpStatusCode.OK)
                    {
                        if (advert.UploadedPhotos.Count > 0)
                        {
                            await UpdatePhotos(advert, maxAdverts, postProgress, progress);
                        }
                        if (advert.AdvertUpdateResult.UpdateResult == UpdateResult.Succeeded)
                        {
                            break;
                        }
                        if (i < maxRetries - 1)
                            await SilentDeleteAdvertExecute(advert.NewAdvertId);
                    }
                    else
                    {
                        // Retry
                        await SilentDeleteAdvertExecute(advert.NewAdvertId);
                    }
                }
            }

            // Cleared on every path that reaches here, whether or not the copy came online.
            advert.AdvertUpdateResult.WaitingForAdvertOnlineStatus = false;

            if (retval.StatusCode == HttpStatusCode.OK)
            {
                await CopyAdvertAttributesAndValidate(advert, progress, maxAdverts, postProgress, retval);
            }
            else
            {
                advert.AdvertUpdateResult.PostErrorMessage = "Wachten op online status van nieuwe advertentie voor " + advert.Title + " duurde te lang";
                advert.AdvertUpdateResult.UpdateResult = UpdateResult.CouldNotUpdateDescription;
            }

            // Any result other than Succeeded reports 100% with a failure message and returns the
            // credit counted earlier.
            if (advert.AdvertUpdateResult.UpdateResult != UpdateResult.Succeeded)
            {
                progress?.Report(GetProgress(advert, maxAdverts, 100, "Omhoogplaatsen mislukt!"));
                await CreditsHandler.AdvertsUpdated(-1);
            }

            if (advert.AdvertUpdateResult.UpdateResult == UpdateResult.Succeeded)
            {
                // The old advert is deleted only if it was not already removed before posting.
                if (Settings.AutoDelete && !advert.DeleteBeforeRefreshing)
                {
                    await SilentDeleteAdvertExecute(advert);
                }
            }

            // Sequential mode reports the advert once, in UpdateAdverts, after its result is processed.
            if (Settings.UseThreadingForAdverts)
                AdvertUpdated?.Invoke(advert, cancelToken);
        }

        private static async Task CopyAdvertAttributesAndValidate(Advertentie advert, IProgress<Tuple<Advertentie, Tuple<int, string>>> progress, int maxAdverts,
            int advertProgress, HttpResponseMessage advertUrlResult)
        {
            // Attributes are copied first. Only if ValidateAdvert leaves the result as Succeeded
            // does the method report success and pass the advert to SendAdvertToRefresher.
            await RefreshAllAttributes(advert);

            await ValidateAdvert(advert, advert.NewAdvert);

            if (advert.AdvertUpdateResult.UpdateResult == UpdateResult.Succeeded)
            {
                progress?.Report(GetProgress(advert, maxAdverts, advertProgress, "Advertentie geplaatst!"));
                SendAdvertToRefresher(advert, true);
            }
        }

        #endregion PublicMethods

        #endregion AdvertManagement
    }
}
