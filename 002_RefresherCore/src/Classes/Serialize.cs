/*
 * Extension methods that turn the model types back into JSON with the same converter settings
 * their FromJson readers use, so writing and reading follow one set of rules.
 */
namespace RefresherCore.Classes
{
    using System;
    using Marktplaats;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// The class sits in RefresherCore.Classes, so callers need that namespace imported to see
    /// ToJson; the overload is picked by the value's static type, and two of them take arrays.
    /// </summary>
    public static class Serialize
    {
        public static string ToJson(this Advertentie[] self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
        public static string ToJson(this AdvertentieHealth[] self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
        public static string ToJson(this AdvertStatistics self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
        public static string ToJson(this PhotoUploadResponse self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
        public static string ToJson(this Attributes self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
        public static string ToJson(this Images self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
        public static string ToJson(this AdvertentieNieuw self) => JsonConvert.SerializeObject(self, RefresherCore.Converters.Converter.Settings);
    }
}
