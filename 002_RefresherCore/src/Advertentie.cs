/*
 * One advert of the user: a row of the site's getItems.json, read by FromJson and written back by
 * Serialize, and what a bump gathers on it. ItemId is the site's id ("m" and a number), which the
 * API, the forms and findability take; the short link takes the number alone. The advert's photos
 * lie in its own folder, named by its id, under the user's directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Marktplaats;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using RefresherCore.Classes;
using RefresherCore.Classes.Marktplaats;
using RefresherCore.Enums;

namespace RefresherCore
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Advertentie
    {
        private const string ApiUrl = "https://api.marktplaats.nl/v1/advertisements/";

        public static Advertentie[] FromJson(string json) => JsonConvert.DeserializeObject<Advertentie[]>(json, RefresherCore.Converters.Converter.Settings);

        [JsonProperty("itemId")]
        public string ItemId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// In cents.
        /// </summary>
        [JsonProperty("price")]
        public long Price { get; set; }

        [JsonProperty("priceType")]
        public PriceTypeEnum.PriceType? PriceType { get; set; }

        [JsonProperty("biddingEnabled")]
        public bool BiddingEnabled { get; set; }

        [JsonProperty("categoryId")]
        public long CategoryId { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("status")]
        public StatusEnum.Status? Status { get; set; }

        [JsonProperty("dealerPackage")]
        public DealerPackageEnum.DealerPackage? DealerPackage { get; set; }

        public string AdvertUrl => string.Format(Constants.AdvertUrl, AdvertInfoAdvertId());

        public string AdvertApiUrl => ApiUrl + ItemId;

        public string AdvertImagesApiUrl => AdvertApiUrl + "/images";

        /// <summary>
        /// The advert as the API gave it at the start of a bump.
        /// </summary>
        public JObject AdvertFromApi { get; set; }

        /// <summary>
        /// Empty when the API gave an advert with a price model, which a bump needs.
        /// </summary>
        public string ErrorMessage => AdvertFromApi?.SelectToken("priceModel.modelType") == null
            ? $"Advertentie {Title} kon niet worden opgehaald"
            : string.Empty;

        public AdvertentieHealth AdvertHealth { get; set; }

        public string Folder => WebsiteHandler.Instance.LoggedInUser.GetUserDirectory + ItemId;

        public int UpdateNumber { get; set; }

        public AdvertUpdateResult AdvertUpdateResult { get; set; } = new AdvertUpdateResult();

        public bool DeleteBeforeRefreshing { get; set; }

        public bool IsBeingDeleted { get; set; }

        public string DeleteAdvertItem => ItemId;

        public List<Uri> ImageURLs { get; set; } = new List<Uri>();

        /// <summary>
        /// The real description, kept while the posted copy carries a placeholder.
        /// </summary>
        public string Tekst { get; set; }

        public AdvertentieNieuw NewAdvert { get; set; }

        public string NewAdvertId => NewAdvert?.ItemId ?? string.Empty;

        public string NewAdvertApiId => NewAdvertId;

        /// <summary>
        /// The answers to the photos uploaded from the advert's folder, in the folder's order.
        /// </summary>
        public List<PhotoUploadResponse> UploadedPhotos { get; } = new List<PhotoUploadResponse>();

        public bool HasUploadedLocalPhotos => UploadedPhotos.Count > 0 && UploadedPhotos.All(x => x.Valid);

        /// <summary>
        /// The edit form's values that give the new advert the uploaded photos, in their order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> PostDataForEditPage => UploadedPhotos.SelectMany(x => new[]
        {
            new KeyValuePair<string, string>("images.ids", x.Id),
            new KeyValuePair<string, string>("images.urls", x.Url)
        });

        public string FindAbilityAdvertId() => ItemId;

        public string AdvertInfoAdvertId() => ItemId.TrimStart('m');

        public string GetImageNumberAsString(int index) => index.ToString();

        public async Task<bool> LocalFolderExists()
        {
            return await FileSystem.Current.LocalStorage.CheckExistsAsync(Folder) == ExistenceCheckResult.FolderExists;
        }

        public void CreateLocalFolder()
        {
            FileSystem.Current.LocalStorage.CreateFolderAsync(Folder, CreationCollisionOption.OpenIfExists).Wait();
        }

        public Task<AdvertentieNieuw> GetNewAdvertFromApi() => GetAdvertFromApi(NewAdvertApiId);

        /// <summary>
        /// An advert that the API does not have comes back empty, with CategoryId 0.
        /// </summary>
        public static async Task<AdvertentieNieuw> GetAdvertFromApi(string id)
        {
            var advert = await WebsiteHandler.GetJsonObjectFromApiPage(ApiUrl + id);
            return advert == null ? new AdvertentieNieuw() : AdvertentieNieuw.FromJson(advert.ToString());
        }
    }
}
