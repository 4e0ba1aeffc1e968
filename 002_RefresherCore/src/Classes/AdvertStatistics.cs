/*
 * Statistics for one advert read from JSON: FromJson maps the camelCase keys onto long counters
 * and a links block, using the same converter settings that Serialize.ToJson uses.
 */
namespace RefresherCore.Classes
{
    using Marktplaats;
    using Newtonsoft.Json;

    public class AdvertStatistics
    {
        public static AdvertStatistics FromJson(string json) => JsonConvert.DeserializeObject<AdvertStatistics>(json, RefresherCore.Converters.Converter.Settings);

        [JsonProperty("_links")]
        public Links Links { get; set; }

        /// <summary>
        /// All counters are long, and a key absent from the JSON leaves its counter at zero.
        /// </summary>
        [JsonProperty("numberOfViews")]
        public long NumberOfViews { get; set; }

        [JsonProperty("numberOfAsqs")]
        public long NumberOfAsqs { get; set; }

        [JsonProperty("numberOfBids")]
        public long NumberOfBids { get; set; }

        [JsonProperty("numberOfUrlClicks")]
        public long NumberOfUrlClicks { get; set; }

        [JsonProperty("numberOfPhoneClicks")]
        public long NumberOfPhoneClicks { get; set; }

        [JsonProperty("numberOfFavoriteClicks")]
        public long NumberOfFavoriteClicks { get; set; }

        [JsonProperty("minFindabilityIndicator")]
        public long MinFindabilityIndicator { get; set; }
    }
}
