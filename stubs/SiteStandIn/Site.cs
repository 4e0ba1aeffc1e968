/*
 * Stand-in for the marketplace site (its www, api, link and image hosts) and the maker's credit
 * server (refresher.example), which no machine here reaches. It is a Flurl HttpClientFactory: a
 * test installs it with FlurlHttp.Configure before the first request, and every client the core
 * makes then sends its requests to a handler that answers here, in-process. The state (accounts,
 * adverts, photos, sessions) is built by the test; every answer is computed from that state and
 * from the request. Marketplace.cs and MakerServer.cs hold the answers of the two servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http.Configuration;
using Newtonsoft.Json.Linq;

namespace SiteStandIn
{
    /// <summary>
    /// A marketplace account, which is also the maker's account of the same e-mail address.
    /// Unpaid until the test gives credits, a donation or the weekend right.
    /// </summary>
    public class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Postcode { get; set; }
        public string PhoneNumber { get; set; }
        public long SellerId { get; set; }
        public int Credits { get; set; }
        public int CreditAmount { get; set; }
        public DateTime CreditDate { get; set; } = DateTime.Today;
        public int Donated { get; set; }
        public bool Weekend { get; set; }
    }

    public class Advert
    {
        public string Id { get; set; }
        public Account Owner { get; set; }
        public string CategoryName { get; set; }
        public bool BiddingEnabled { get; set; }
        /// <summary>
        /// The advert as the API shows it, from its title on.
        /// </summary>
        public JObject Data { get; set; }
        public List<long> ImageIds { get; } = new List<long>();

        public string Title => (string)Data["title"];
        public string Description => (string)Data["description"];
        public string Number => Id.Substring(1);

        /// <summary>
        /// How many more times its short link or page answers 404, as while the site processes it.
        /// </summary>
        public int PagesBeforeOnline { get; set; }
    }

    /// <summary>
    /// What the maker's server was told of an advert with the processadvert tag.
    /// </summary>
    public class ProcessedAdvert
    {
        public string Email { get; set; }
        public string Title { get; set; }
        public JObject Advert { get; set; }
        public bool Confirmed { get; set; }
    }

    public partial class Site : DefaultHttpClientFactory
    {
        private readonly object _lock = new object();
        private long _lastId = 1000;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<long, byte[]> _images = new Dictionary<long, byte[]>();
        private readonly Dictionary<long, string> _categories = new Dictionary<long, string> { [445] = "Fietsen" };

        private class Session
        {
            public Account Account;
            public string Token;
        }

        public List<Account> Accounts { get; } = new List<Account>();
        public List<Advert> Adverts { get; } = new List<Advert>();
        public List<ProcessedAdvert> ProcessedAdverts { get; } = new List<ProcessedAdvert>();

        /// <summary>
        /// Every request, as its method and address, in the order they came.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// How often a new advert's short link or page answers 404 before it is online.
        /// </summary>
        public int PagesBeforeOnline { get; set; }

        /// <summary>
        /// How many edit forms the site refuses, with a server error, before it takes them.
        /// </summary>
        public int EditRefusals { get; set; }

        /// <summary>
        /// Hosts that no connection reaches: a request to one fails as on a network error.
        /// </summary>
        public List<string> Unreachable { get; } = new List<string>();

        /// <summary>
        /// The form tokens of the sessions that logging in started.
        /// </summary>
        public List<string> SessionTokens
        {
            get
            {
                lock (_lock)
                    return _sessions.Values.Select(x => x.Token).ToList();
            }
        }

        public override HttpMessageHandler CreateMessageHandler() => new SiteHandler(this);

        private long NextId() => Interlocked.Increment(ref _lastId);

        public Account AddAccount(string email, string password, string postcode = "1234AB", string phoneNumber = "0612345678")
        {
            var account = new Account { Email = email, Password = password, Postcode = postcode, PhoneNumber = phoneNumber, SellerId = NextId() };
            lock (_lock)
                Accounts.Add(account);
            return account;
        }

        public Advert AddAdvert(Account owner, string title, string description, int photos, long askingPrice = 2500, string modelType = "fixed")
        {
            var advert = new Advert
            {
                Id = "m" + NextId(),
                Owner = owner,
                CategoryName = _categories[445],
                Data = new JObject
                {
                    ["title"] = title,
                    ["description"] = description,
                    ["categoryId"] = 445,
                    ["priceModel"] = new JObject { ["modelType"] = modelType, ["askingPrice"] = askingPrice, ["minimalBid"] = 0 },
                    ["location"] = new JObject { ["postcode"] = owner.Postcode, ["cityName"] = "Utrecht" },
                    ["seller"] = new JObject { ["sellerId"] = owner.SellerId, ["sellerName"] = owner.Email },
                    ["showOnMap"] = true,
                    ["status"] = "ACTIVE",
                    ["properties"] = new JArray(),
                    ["delivery"] = "Ophalen"
                }
            };
            for (var i = 0; i < photos; i++)
                advert.ImageIds.Add(AddImage(GenerateImage(advert.Title.Length + i)));
            lock (_lock)
                Adverts.Add(advert);
            return advert;
        }

        public Advert FindAdvert(string id)
        {
            lock (_lock)
                return Adverts.FirstOrDefault(x => x.Id == id);
        }

        public byte[] Image(long id)
        {
            lock (_lock)
                return _images.TryGetValue(id, out var bytes) ? bytes : null;
        }

        private long AddImage(byte[] bytes)
        {
            var id = NextId();
            lock (_lock)
                _images[id] = bytes;
            return id;
        }

        /// <summary>
        /// A small bitmap of 4 by 4 pixels in a colour of its own.
        /// </summary>
        private static byte[] GenerateImage(int seed)
        {
            const int side = 4, pixels = side * side * 4;
            var bitmap = new byte[54 + pixels];
            Encoding.ASCII.GetBytes("BM").CopyTo(bitmap, 0);
            BitConverter.GetBytes(bitmap.Length).CopyTo(bitmap, 2);
            BitConverter.GetBytes(54).CopyTo(bitmap, 10);
            BitConverter.GetBytes(40).CopyTo(bitmap, 14);
            BitConverter.GetBytes(side).CopyTo(bitmap, 18);
            BitConverter.GetBytes(side).CopyTo(bitmap, 22);
            BitConverter.GetBytes((short)1).CopyTo(bitmap, 26);
            BitConverter.GetBytes((short)32).CopyTo(bitmap, 28);
            BitConverter.GetBytes(pixels).CopyTo(bitmap, 34);
            for (var i = 54; i < bitmap.Length; i++)
                bitmap[i] = (byte)(seed * 40 + i % 4 * 70);
            return bitmap;
        }

        internal async Task<HttpResponseMessage> Answer(HttpRequestMessage request, IDictionary<string, string> cookies)
        {
            var uri = request.RequestUri;
            lock (_lock)
                Requests.Add(request.Method + " " + uri.AbsoluteUri);
            if (Unreachable.Contains(uri.Host))
                throw new HttpRequestException("Geen verbinding met " + uri.Host);

            switch (uri.Host)
            {
                case "refresher.example":
                    return AnswerMaker(Form(await Text(request)));
                case "www.marktplaats.nl":
                    return await AnswerWww(request, SessionOf(cookies));
                case "api.marktplaats.nl":
                    return AnswerApi(request.Method, uri.AbsolutePath, await Text(request));
                case "link.marktplaats.nl":
                    return Page("m" + uri.AbsolutePath.Trim('/'));
                case ImageHost:
                    return AnswerImage(uri.AbsolutePath);
            }
            return NotFound();
        }

        /// <summary>
        /// An advert's page, once it is online.
        /// </summary>
        private HttpResponseMessage Page(string id)
        {
            var advert = FindAdvert(id);
            lock (_lock)
            {
                if (advert == null)
                    return NotFound();
                if (advert.PagesBeforeOnline > 0)
                {
                    advert.PagesBeforeOnline--;
                    return NotFound();
                }
            }
            return Html("<html><body>Advertentie</body></html>");
        }

        private Session SessionOf(IDictionary<string, string> cookies)
        {
            lock (_lock)
                return cookies.TryGetValue(SessionCookie, out var id) && _sessions.TryGetValue(id, out var session) ? session : null;
        }

        private static async Task<string> Text(HttpRequestMessage request)
        {
            return request.Content == null || request.Content is MultipartContent ? string.Empty : await request.Content.ReadAsStringAsync();
        }

        private static System.Collections.Specialized.NameValueCollection Form(string body) => System.Web.HttpUtility.ParseQueryString(body);

        private static HttpResponseMessage Json(JToken json, HttpStatusCode status = HttpStatusCode.OK)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(json.ToString(), Encoding.UTF8, "application/json") };
        }

        private static HttpResponseMessage Html(string html, HttpStatusCode status = HttpStatusCode.OK)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(html, Encoding.UTF8, "text/html") };
        }

        private static HttpResponseMessage NotFound()
        {
            return Json(new JObject { ["error"] = "Not Found", ["status"] = 404 }, HttpStatusCode.NotFound);
        }
    }

    /// <summary>
    /// Sends a request to the site with the cookies of its own jar, and keeps the cookies that the
    /// site sets, as a real handler would; each Flurl client has its own handler and so its own jar.
    /// </summary>
    internal class SiteHandler : HttpClientHandler
    {
        private readonly Site _site;

        public SiteHandler(Site site)
        {
            _site = site;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var cookies = new Dictionary<string, string>();
            if (UseCookies)
                foreach (Cookie cookie in CookieContainer.GetCookies(request.RequestUri))
                    cookies[cookie.Name] = cookie.Value;

            var response = await _site.Answer(request, cookies);
            response.RequestMessage = request;
            if (UseCookies && response.Headers.TryGetValues("Set-Cookie", out var values))
                foreach (var value in values)
                    CookieContainer.SetCookies(request.RequestUri, value);
            return response;
        }
    }
}
