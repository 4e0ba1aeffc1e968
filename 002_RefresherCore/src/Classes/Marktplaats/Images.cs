/*
 * Image list of an advert: Images wraps an embedded list of MpAdvertisementImage, each with an id,
 * a status and four size variants whose Href gives the picture address, plus links to the image
 * blob and its metadata.
 */
namespace RefresherCore.Classes.Marktplaats
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class Images
    {
        public static Images FromJson(string json) => JsonConvert.DeserializeObject<Images>(json, RefresherCore.Converters.Converter.Settings);

        [JsonProperty("_links")]
        public ImagesLinks Links { get; set; }

        [JsonProperty("_embedded")]
        public Embedded Embedded { get; set; }
    }

    /// <summary>
    /// The key here is singular, unlike the plural key on AdvertentieNieuwEmbedded that holds this
    /// whole Images object.
    /// </summary>
    public class Embedded
    {
        [JsonProperty("mp:advertisement-image")]
        public List<MpAdvertisementImage> MpAdvertisementImage { get; set; }
    }

    public class MpAdvertisementImage
    {
        [JsonProperty("_links")]
        public MpAdvertisementImageLinks Links { get; set; }

        [JsonProperty("imageId")]
        public long ImageId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The size entries reuse Self, the same href-only type used for link targets.
        /// </summary>
        [JsonProperty("small")]
        public Self Small { get; set; }

        [JsonProperty("medium")]
        public Self Medium { get; set; }

        [JsonProperty("large")]
        public Self Large { get; set; }

        [JsonProperty("xlarge")]
        public Self Xlarge { get; set; }
    }

    public class Self
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    public class MpAdvertisementImageLinks
    {
        [JsonProperty("self")]
        public Self Self { get; set; }

        [JsonProperty("mp:image-blob")]
        public MpImage MpImageBlob { get; set; }

        [JsonProperty("mp:image-meta")]
        public MpImage MpImageMeta { get; set; }
    }

    /// <summary>
    /// When Templated is true, the Href is a URI template whose placeholders must be filled in
    /// before it is requested.
    /// </summary>
    public class MpImage
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("templated")]
        public bool Templated { get; set; }
    }

    public class ImagesLinks
    {
        [JsonProperty("self")]
        public Self Self { get; set; }

        [JsonProperty("curies")]
        public List<Cury> Curies { get; set; }
    }
}
