/*
 * The site's answer to one uploaded photo: the id and address it gave the image. PhotoNumber is
 * the photo's place among the advert's photos, set by the uploader and not part of the answer.
 */
namespace RefresherCore.Classes.Marktplaats
{
    using Newtonsoft.Json;

    public class PhotoUploadResponse
    {
        public static PhotoUploadResponse FromJson(string json) => JsonConvert.DeserializeObject<PhotoUploadResponse>(json, RefresherCore.Converters.Converter.Settings) ?? new PhotoUploadResponse();

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonIgnore]
        public int PhotoNumber { get; set; }

        /// <summary>
        /// An answer without an id or address is no uploaded photo, as is an empty response.
        /// </summary>
        [JsonIgnore]
        public bool Valid => !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Url);
    }
}
