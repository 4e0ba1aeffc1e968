/*
 * Helpers of the core: HTML text, the JSON of an advert, the text of a response, the headers that
 * the site expects, the conversion of a confirmation into the PC's dialog, and PATCH, which
 * HttpClient lacks on netstandard2.0.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl.Http;
using Newtonsoft.Json.Linq;
using RefresherCore.Classes;

namespace RefresherCore
{
    public static class Extensions
    {
        private const string UserAgent = "Mozilla/5.0 (Linux; Android 9; Mobile) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/80.0 Mobile Safari/537.36";
        private const string Accept = "application/json";

        public static string DecodeHTML(this string text)
        {
            return WebUtility.HtmlDecode(text);
        }

        public static string EncodeHTML(this string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        public static string StripHtml(this string text)
        {
            return Regex.Replace(text, "<.*?>", string.Empty);
        }

        /// <summary>
        /// Leaves a message fit for the user: "Fout op https://x.nl/a b" becomes "Fout op  b".
        /// </summary>
        public static string RemoveUrls(this string text)
        {
            return Regex.Replace(text, @"https?://\S+", string.Empty);
        }

        /// <summary>
        /// Replaces the value at the path; returns an empty text when it did, or why it could not.
        /// </summary>
        public static string SetToken(this JToken token, string path, object value)
        {
            var target = token.SelectToken(path);
            if (target == null)
                return $"Veld {path} niet gevonden";

            target.Replace(JToken.FromObject(value));
            return string.Empty;
        }

        public static void RemoveFields(this JToken token, params string[] fields)
        {
            foreach (var field in fields)
                (token as JObject)?.Remove(field);
        }

        public static string ConvertToText(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Sets the headers on the client's own HttpClient, which the core calls directly; a header
        /// that is there already is left as it is.
        /// </summary>
        public static IFlurlClient SetDefaultHeaders(this IFlurlClient client)
        {
            var headers = client.HttpClient.DefaultRequestHeaders;
            if (!headers.Contains("User-Agent"))
                headers.TryAddWithoutValidation("User-Agent", UserAgent);
            if (!headers.Contains("Accept"))
                headers.TryAddWithoutValidation("Accept", Accept);
            return client;
        }

        public static IFlurlRequest SetDefaultHeaders(this IFlurlRequest request)
        {
            return request.WithHeader("User-Agent", UserAgent).WithHeader("Accept", Accept);
        }

        /// <summary>
        /// A confirmation with an action asks yes or no; one without only informs.
        /// </summary>
        public static UserDialog ConvertToUserDialog(this ConfirmConfig dialog)
        {
            return new UserDialog
            {
                Title = dialog.Title,
                Message = dialog.Message,
                OnConfirm = dialog.OnConfirm,
                UseYesNo = dialog.OnConfirm != null
            };
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content)
        {
            return client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content });
        }
    }
}
