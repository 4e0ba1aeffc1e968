/*
 * Attribute definitions as JSON: a links block and a list of fields, each with a key, labels, a
 * type, allowed values or options, and flags saying whether it is mandatory, searchable, writable
 * or updateable.
 */
namespace RefresherCore.Classes.Marktplaats
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    public class Attributes
    {
        public static Attributes FromJson(string json) => JsonConvert.DeserializeObject<Attributes>(json, RefresherCore.Converters.Converter.Settings);

        [JsonProperty("_links")]
        public Links Links { get; set; }

        [JsonProperty("fields")]
        public List<Field> Fields { get; set; }
    }

    /// <summary>
    /// The nq specifier makes the debugger show the DebuggerDisplay string without quotes, and that
    /// private property is referenced only by this attribute.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class Field
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("labels")]
        public Labels Labels { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Values and Options are separate lists, and either stays null when its key is absent.
        /// </summary>
        [JsonProperty("values")]
        public List<string> Values { get; set; }

        [JsonProperty("options")]
        public List<Option> Options { get; set; }

        [JsonProperty("mandatory")]
        public bool Mandatory { get; set; }

        [JsonProperty("searchable")]
        public bool Searchable { get; set; }

        [JsonProperty("writable")]
        public bool Writable { get; set; }

        [JsonProperty("updateable")]
        public bool Updateable { get; set; }

        private string DebuggerDisplay
        {
            get
            {
                return  $"Key {Key} - Mandatory: {Mandatory} - Type {Type} - Write: {Writable} - Updateable: {Updateable}";
            }
        }
    }

    /// <summary>
    /// Only the Dutch label is mapped, from the nl-NL key, so labels in other languages are dropped
    /// on reading.
    /// </summary>
    public class Labels
    {
        [JsonProperty("nl-NL")]
        public string NlNl { get; set; }
    }

    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class Option
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("labels")]
        public Labels Labels { get; set; }

        private string DebuggerDisplay
        {
            get
            {
                return $"Key {Key} - Labels: {Labels}";
            }
        }
    }
}
