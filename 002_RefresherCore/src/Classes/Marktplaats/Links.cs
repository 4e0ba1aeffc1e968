/*
 * Link blocks shared by the JSON models: Links carries user-level link relations for
 * AdvertStatistics and Attributes, Describedby is the plain href target used throughout, and Cury
 * names the prefix used by the colon-prefixed keys.
 */
namespace RefresherCore.Classes.Marktplaats
{
    using Newtonsoft.Json;

    public class Links
    {
        [JsonProperty("self")]
        public Describedby Self { get; set; }

        [JsonProperty("describedby")]
        public Describedby Describedby { get; set; }

        /// <summary>
        /// Curies is an array here but a List in the advert and image link types, and both read the
        /// same JSON array.
        /// </summary>
        [JsonProperty("curies")]
        public Cury[] Curies { get; set; }

        [JsonProperty("mp:user-profile")]
        public Describedby MpUserProfile { get; set; }

        [JsonProperty("mp:user-reviews-settings")]
        public Describedby MpUserReviewsSettings { get; set; }

        [JsonProperty("mp:user-reviews")]
        public Describedby MpUserReviews { get; set; }

        [JsonProperty("mp:user-advertisements")]
        public Describedby MpUserAdvertisements { get; set; }

        [JsonProperty("mp:user-statistics")]
        public Describedby MpUserStatistics { get; set; }

        [JsonProperty("mp:change-email")]
        public Describedby MpChangeEmail { get; set; }
    }

    public class Describedby
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    public class Cury
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        /// <summary>
        /// Templated marks the Href as a URI template to expand, with Name as the prefix it stands
        /// for.
        /// </summary>
        [JsonProperty("templated")]
        public bool Templated { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
