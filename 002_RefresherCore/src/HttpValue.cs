/*
 * A form or query value as a key and a value, and a list of them that turns into a form body, a
 * query string or the key-value pairs that HttpClient's form content takes. A null entry, which a
 * page reader returns for a value that is not there, is left out of all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RefresherCore
{
    public class HttpValue
    {
        public HttpValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }

    public class HttpValueCollection : List<HttpValue>
    {
        public void Add(string key, string value)
        {
            Add(new HttpValue(key, value));
        }

        public List<KeyValuePair<string, string>> ToKeyValuePairList()
        {
            return this.Where(x => x != null).Select(x => new KeyValuePair<string, string>(x.Key, x.Value ?? string.Empty)).ToList();
        }

        /// <summary>
        /// The form body, for example "a=1&amp;b=x%20y".
        /// </summary>
        public override string ToString()
        {
            return string.Join("&", ToKeyValuePairList().Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value)));
        }

        /// <summary>
        /// The query string to append to a page, starting with "?"; empty when there are no values.
        /// </summary>
        public string GetToString()
        {
            var body = ToString();
            return body == string.Empty ? string.Empty : "?" + body;
        }
    }
}
