/*
 * Shape of a single advert as the marketplace API returns it, read through FromJson with the
 * shared converter settings. The advert carries links to related resources, an embedded image
 * list, price, location and seller blocks, and open and close dates. Each JsonProperty attribute
 * ties a C# name to the exact JSON key, including colon-prefixed keys that no C# name can hold, so
 * a property can be renamed freely, but changing an attribute string breaks the mapping.
 */
namespace RefresherCore.Classes.Marktplaats
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class AdvertentieNieuw
    {
        public static AdvertentieNieuw FromJson(string json) => JsonConvert.DeserializeObject<AdvertentieNieuw>(json, RefresherCore.Converters.Converter.Settings);

        [JsonProperty("_links")]
        public AdvertentieNieuwLinks Links { get; set; }

        /// <summary>
        /// The embedded block holds the full image list inline, while the link under the same key
        /// name gives only its address.
        /// </summary>
        [JsonProperty("_embedded")]
        public AdvertentieNieuwEmbedded Embedded { get; set; }

        [JsonProperty("itemId")]
        public string ItemId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("categoryId")]
        public long CategoryId { get; set; }

        [JsonProperty("priceModel")]
        public PriceModel PriceModel { get; set; }

        [JsonProperty("location")]
        public Location Location { get; set; }

        [JsonProperty("seller")]
        public Seller Seller { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("showOnMap")]
        public bool ShowOnMap { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The dates are DateTimeOffset, so the offset in the JSON timestamp is kept instead of
        /// being folded into local time.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTimeOffset StartDate { get; set; }

        [JsonProperty("closeDate")]
        public DateTimeOffset CloseDate { get; set; }

        [JsonProperty("renewPossible")]
        public bool RenewPossible { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Lists stay null when their key is missing, so callers must check before iterating.
        /// </summary>
        [JsonProperty("properties")]
        public List<string> Properties { get; set; }

        [JsonProperty("viewingAge")]
        public string ViewingAge { get; set; }

        [JsonProperty("delivery")]
        public string Delivery { get; set; }
    }

    /// <summary>
    /// Wrapper for the embedded image collection, kept apart from Images.Embedded because the two
    /// read different keys.
    /// </summary>
    public class AdvertentieNieuwEmbedded
    {
        [JsonProperty("mp:advertisement-images")]
        public Images MpAdvertisementImages { get; set; }
    }

    /// <summary>
    /// Link relations for one advert; every entry is a Describedby holding only an href, and Curies
    /// is a List here but an array in Links.
    /// </summary>
    public class AdvertentieNieuwLinks
    {
        [JsonProperty("self")]
        public Describedby Self { get; set; }

        [JsonProperty("describedby")]
        public Describedby Describedby { get; set; }

        [JsonProperty("curies")]
        public List<Cury> Curies { get; set; }

        [JsonProperty("mp:category")]
        public Describedby MpCategory { get; set; }

        [JsonProperty("mp:seller")]
        public Describedby MpSeller { get; set; }

        [JsonProperty("mp:advertisement-features")]
        public Describedby MpAdvertisementFeatures { get; set; }

        [JsonProperty("mp:advertisement-purchased-features")]
        public Describedby MpAdvertisementPurchasedFeatures { get; set; }

        [JsonProperty("mp:advertisement-images")]
        public Describedby MpAdvertisementImages { get; set; }

        [JsonProperty("mp:advertisement-statistics")]
        public Describedby MpAdvertisementStatistics { get; set; }

        [JsonProperty("mp:bids")]
        public Describedby MpBids { get; set; }

        [JsonProperty("mp:ask-seller-question")]
        public Describedby MpAskSellerQuestion { get; set; }

        [JsonProperty("mp:advertisement-transactions")]
        public Describedby MpAdvertisementTransactions { get; set; }

        [JsonProperty("mp:fitments")]
        public Describedby MpFitments { get; set; }

        [JsonProperty("mp:fitments-by-ktype")]
        public Describedby MpFitmentsByKtype { get; set; }

        [JsonProperty("mp:advertisement-website-link")]
        public Describedby MpAdvertisementWebsiteLink { get; set; }

        [JsonProperty("mp:advertisement-renew")]
        public Describedby MpAdvertisementRenew { get; set; }
    }

    /// <summary>
    /// Postcode is a string, so letters and spaces in it are kept exactly as given.
    /// </summary>
    public class Location
    {
        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        [JsonProperty("cityName")]
        public string CityName { get; set; }
    }

    /// <summary>
    /// ModelType is kept as raw text, and AskingPrice and MinimalBid are whole numbers taken as
    /// sent, with no unit conversion here.
    /// </summary>
    public class PriceModel
    {
        [JsonProperty("modelType")]
        public string ModelType { get; set; }

        [JsonProperty("askingPrice")]
        public long AskingPrice { get; set; }

        [JsonProperty("minimalBid")]
        public long MinimalBid { get; set; }
    }

    /// <summary>
    /// PhoneNumber is a string, so leading zeros and a plus sign survive, and a missing KvkNumber
    /// reads as zero.
    /// </summary>
    public class Seller
    {
        [JsonProperty("sellerId")]
        public long SellerId { get; set; }

        [JsonProperty("sellerName")]
        public string SellerName { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("acceptPaypal")]
        public bool AcceptPaypal { get; set; }

        [JsonProperty("kvkNumber")]
        public long KvkNumber { get; set; }

        [JsonProperty("showEmail")]
        public bool ShowEmail { get; set; }
    }
}
