/*
 * Wraps one shared HTTP client setup for talking to the marketplace, with a lazily created
 * singleton that owns the logged-in user and one cookie container. Every request helper either
 * takes an explicit Flurl client or falls back to the singleton's WebClient, so cookies set by one
 * call are sent on the next. Invoke is the central dispatcher that maps an HttpMethod to the
 * matching HttpClient call and checks the status code. The JSON, form-post, page and download
 * helpers build content, pass through Invoke or call HttpClient directly, and turn the response
 * into text, JSON or bytes.
 */
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RefresherCore.Classes;
using System.IO;

namespace RefresherCore
{
    public class WebsiteHandler
    {

        /// <summary>
        /// //////////////////////////////////////////////////////////////////////////////////////////////////
        /// Singleton
        /// //////////////////////////////////////////////////////////////////////////////////////////////////
        /// </summary>

        private static WebsiteHandler _websiteHandler = null;

        /// <summary>
        /// Backing field for Device; it stays null until a caller assigns it.
        /// </summary>
        private static TargetDevice _device;

        public static RefresherCore.Classes.TargetDevice Device
        {
            get
            {
                // Reading Device before anything has set it throws, so set it during start-up
                // before any code asks for it.
                if (_device == null)
                    throw new Exception("Device has not been set!");
                return _device;
            }
            set
            {
                _device = value;
            }
        }

        IFlurlClient _webClient = null;
        /// <summary>
        /// Filled on first read of Cookies, and shared by every client made through NewWebClient.
        /// </summary>
        private CookieContainer _cookies;
        private static HttpClientHandler _newWebClientHandler = null;
        private HttpClientHandler _httpHandler = new HttpClientHandler();

        /// <summary>
        /// Private so that the only way to get an instance is through Instance.
        /// </summary>
        private WebsiteHandler()
        {
            LoggedInUser = new User();
            ///Start client
            _httpHandler = new HttpClientHandler();
            // Redirects are turned off here, so a 302 would reach the caller as a response and not
            // be followed.
            _httpHandler.AllowAutoRedirect = false;
            _httpHandler.CookieContainer = Cookies;
            _httpHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;


            // Changes Flurl's global settings, so cookie handling is switched on for every Flurl
            // client in the process, not just this one.
            Flurl.Http.FlurlHttp.Configure(settings =>
            {
                settings.CookiesEnabled = true;
            });

            // Trick om te zorgen dat er geen cookies worden gecached.
            WebClient.HttpClient.DefaultRequestHeaders.Connection.Add("keep-alive");
            WebClient.HttpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                MaxAge = TimeSpan.Zero
            };
        }

        public static WebsiteHandler Instance
        {
            get
            {
                if (_websiteHandler == null)
                {
                    // Created on first access only; SetDefaultHeaders runs after the constructor,
                    // because it is called on the finished instance's WebClient.
                    _websiteHandler = new WebsiteHandler();
                    _websiteHandler.WebClient.SetDefaultHeaders();
                }

                return _websiteHandler;
            }
        }

        public CookieContainer Cookies
        {
            get
            {
                if (_cookies == null)
                    _cookies = new CookieContainer();
                return _cookies;
            }
            set { _cookies = value; }
        }

        /// <summary>
        /// Each call builds a fresh handler and client, overwriting the static handler field, while
        /// still using Instance.Cookies so the new client carries the same session as the
        /// singleton.
        /// </summary>
        public static IFlurlClient NewWebClient(bool allowRedirect = true)
        {

            _newWebClientHandler = new HttpClientHandler();
            _newWebClientHandler.AllowAutoRedirect = allowRedirect;
            _newWebClientHandler.CookieContainer = Instance.Cookies;

            var result = new FlurlClient(new HttpClient(_newWebClientHandler));
            // Trick om te zorgen dat er geen cookies worden gecached.
            result.HttpClient.DefaultRequestHeaders.Connection.Add("keep-alive");
            result.HttpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                MaxAge = TimeSpan.Zero
            };

            return result;
        }

        /// <summary>
        /// Stores the client in _webClient, which the WebClient getter below hands out from then on.
        /// </summary>
        public void ChangeWebClient(IFlurlClient client)
        {
            _webClient = client;
        }
        
        public IFlurlClient WebClient
        {
            get
            {
                return _webClient ?? "http://www.google.nl".EnableCookies().Client;
            }
        }

        /// <summary>
        /// //////////////////////////////////////////////////////////////////////////////////////////////////
        /// Algemene functies om met de website te communiceren
        /// //////////////////////////////////////////////////////////////////////////////////////////////////
        /// </summary>
        /// 

        public User LoggedInUser
        {
            get;
            // Internal setter, so only code in this assembly can replace the user; the constructor
            // starts it with an empty User.
            internal set;
        }

        public async Task<HttpResponseMessage> Invoke(HttpMethod method, string uri, HttpContent body = null, HttpStatusCode requiredStatusCode = HttpStatusCode.OK, string _contentType = "application/x-www-form-urlencoded")
        {
            return await Invoke(method, uri, WebClient, body, requiredStatusCode, _contentType);
        }
        
        /// <summary>
        /// Null webClient falls back to Instance.WebClient; any method name outside GET, HEAD,
        /// POST, PUT, DELETE and PATCH throws NotSupportedException.
        /// </summary>
        public static async Task<HttpResponseMessage> Invoke(HttpMethod method
                                                            , string uri
                                                            , IFlurlClient webClient
                                                            , HttpContent body = null, HttpStatusCode requiredStatusCode = HttpStatusCode.OK, string _contentType = "application/x-www-form-urlencoded")
        {
            webClient = webClient == null ? WebsiteHandler.Instance.WebClient : webClient;
            HttpResponseMessage message;

            switch (method.ToString().ToUpper())
            {
                case "GET":
                // HEAD shares the GET branch and is sent as a GET request.
                case "HEAD":

                    // Bouw query string op
                    var getArgs = "";
                    // The body is read synchronously and turned into a query string, so form
                    // content a=1&b=2 against page p becomes p?a=1&b=2; an empty or null body
                    // leaves the uri unchanged.
                    if (body != null)
                        getArgs = body.ReadAsStringAsync().Result;
                    if (getArgs != "")
                        getArgs = "?" + getArgs;

                    // Haal met GET op.
                    message = await webClient.HttpClient.GetAsync(uri + getArgs);
                    break;
                case "POST":
                    message = await webClient.HttpClient.PostAsync(uri, body);
                    break;
                case "PUT":
                    message = await webClient.HttpClient.PutAsync(uri, body);
                    break;
                case "DELETE":
                    message = await webClient.HttpClient.DeleteAsync(uri);
                    break;
                case "PATCH":
                    message = await webClient.HttpClient.PatchAsync(uri, body);
                    break;
                default:
                    throw new NotSupportedException();
            }
            // Compares the numeric codes and throws only when the response is lower than the
            // required one; with the default OK (200) a 404 passes, while with Found (302) a 200
            // response throws.
            if (message.StatusCode < requiredStatusCode)
                throw new HttpRequestException("Het verwerken van de actie kon niet voltooid worden, probeer het nogmaals.");
            return message;



        }

        /// <summary>
        /// Sends a parameterless GET via ProcessPage and parses the body as a JObject with no
        /// status check.
        /// </summary>
        public static async Task<JObject> GetJsonObjectFromApiPage(string advertPage)
        {
            var responseMessage = await WebsiteHandler.ProcessPage(advertPage, null);
            var returnedText = responseMessage.ConvertToText();

            return JsonConvert.DeserializeObject<JObject>(returnedText);
        }

        public async Task<byte[]> DownloadFile(Uri uri)
        {
            // Goes through Invoke, so any status below 200 throws before the bytes are read.
            HttpResponseMessage response = await Invoke(HttpMethod.Get, uri.ToString(), _contentType: "application/octet-stream");

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<string> HttpUploadFile(string url, string file, Stream fileStream, string paramName, string contentType, HttpValueCollection nvc)
        {
            // The same file string is used both as this part's value and, quoted, as its form
            // field name.
            var editIdContent = new StringContent(file);
            editIdContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
            editIdContent.Headers.ContentDisposition.Name = "\"" + file + "\"";
            
            var fileStreamContent = new StreamContent(fileStream);
            fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
            fileStreamContent.Headers.ContentDisposition.Name = "\"" + paramName + "\"";
            fileStreamContent.Headers.ContentDisposition.FileName = "\"" + file + "\"";
            fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);



            // The boundary is the current tick count in hex, which changes with every call.
            var boundary = DateTime.Now.Ticks.ToString("x");
            var multipartContent = new MultipartFormDataContent(boundary);
            // Content-Type is swapped for one added without validation, so the boundary goes out
            // unquoted exactly as built.
            multipartContent.Headers.Remove("Content-Type");
            multipartContent.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            multipartContent.Add(editIdContent);
            multipartContent.Add(fileStreamContent);


            var response = await WebClient.HttpClient.PostAsync(url, multipartContent);

            fileStreamContent.Dispose();
            // The caller's stream is disposed here, so it must not be used again after the upload.
            fileStream.Dispose();

            return response.ConvertToText();
        }

        /// <summary>For use with Marktplaats API</summary>
        public static async Task<HttpResponseMessage> PatchJsonObject(string page, dynamic jObject, IFlurlClient webClient = null)
        {
            // Wraps the single object in a list so both overloads send a JSON array.
            var items = new List<JObject>();
            items.Add(jObject);
            return await PatchJsonObject(page, items, webClient);
        }

        public static async Task<HttpResponseMessage> PatchJsonObject(string page, List<JObject> items, IFlurlClient webClient = null)
        {
            if (webClient == null)
                webClient = Instance.WebClient;

            Extensions.SetDefaultHeaders(webClient);

            // Builds the array by hand: two items give "[", newline, item1, ",", newline, item2,
            // newline, "]"; an empty list gives brackets around two newlines.
            var json = "[" + Environment.NewLine;

            var count = 0;
            foreach (var item in items)
            {
                if (count > 0)
                {
                    json += "," + Environment.NewLine;
                }
                count++;
                json += JsonConvert.SerializeObject(item, Formatting.None);
                
            }
            json += Environment.NewLine + "]";

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            return await webClient.HttpClient.PatchAsync(page, content);

        }

        public static async Task<HttpResponseMessage> PostJsonObject(string page, dynamic postObject, IFlurlClient webClient = null)
        {
            if (webClient == null)
                webClient = Instance.WebClient;

            // Headers are set on the given client before sending; postObject.ToString() must yield
            // the JSON text, as it does for a JObject.
            Extensions.SetDefaultHeaders(webClient);

            // Doe post request met mobiel device header
            return await webClient.HttpClient.PostAsync(page, new StringContent(postObject.ToString(), System.Text.Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Posts an empty form to the page.
        /// </summary>
        public static async Task<string> Post(string page)
        {
            return await Post(page, new HttpValueCollection());
        }

        public static async Task<string> Post(string page, HttpValueCollection values, PostType content = PostType.HTML, IFlurlClient webClient = null)
        {
            return await Post(page, values.ToKeyValuePairList(), content, webClient);
        }

        public static async Task<string> Post(string page, List<KeyValuePair<string, string>> dataItems, PostType content = PostType.HTML, IFlurlClient webClient = null)
        {
            if (webClient == null)
                webClient = Instance.WebClient;

            // A null list is treated as an empty form so the encoded body is never null.
            if (dataItems == null)
                dataItems = new List<KeyValuePair<string, string>>();

            string returnedText = "";
            try
            {
                if (content == PostType.HTML)
                {
                    FormUrlEncodedContent body = new FormUrlEncodedContent(dataItems);

                    var message = await Invoke(HttpMethod.Post, page, webClient, body, HttpStatusCode.OK, "application/x-www-form-urlencoded");
                    returnedText = message.ConvertToText();
                }
                else if (content == PostType.JSON)
                {
                    // The JSON branch still sends a form-urlencoded body, and like the form branch
                    // takes a 200 reply, also after a followed redirect, or a 302 (Found).
                    var message = await WebsiteHandler.Invoke(HttpMethod.Post, page, webClient, new FormUrlEncodedContent(dataItems), HttpStatusCode.OK, "application/json; charset=UTF-8");
                    returnedText = message.ConvertToText();
                }

            }
            catch { }

            return returnedText;
        }

        public static async Task<string> GetPage(string page, HttpValueCollection dataItems = null)
        {
            string returnedText = "";

            var content = WebsiteHandler.ProcessPage(page, dataItems);

            if (content != null)
            {
                var message = await content;
                returnedText = message.ConvertToText();
            }


            return returnedText;
        }

        public static async Task<HttpResponseMessage> ProcessPage(string page, HttpValueCollection dataItems = null)
        {
            if (dataItems == null)
                dataItems = new HttpValueCollection();

            
            // The output of GetToString is appended directly to the page, so any "?" or separator
            // must come from that method; a null collection is replaced by an empty one first.
            return await Instance.WebClient.HttpClient.GetAsync(page + dataItems.GetToString());
        }

    }
}
