/*
 * The findability record that the site keeps of one advert, matched to the advert by itemId.
 */
namespace RefresherCore.Classes.Marktplaats
{
    using Newtonsoft.Json;

    public class AdvertentieHealth
    {
        [JsonProperty("itemId")]
        public string itemId { get; set; }
    }
}
