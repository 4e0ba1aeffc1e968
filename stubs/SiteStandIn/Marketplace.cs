/*
 * Stand-in for the marketplace site's answers. www.marktplaats.nl: the login, which starts a
 * session (a cookie) with its form token, the profile page, the seller's adverts in batches, their
 * findability, removal (only with the session's token), the photo upload, the edit form that sets
 * an advert's photos, and an advert's page. api.marktplaats.nl: an advertisement, its images, a new
 * one (refused, with the error details, when it lacks what an advert needs) and a JSON patch.
 * link.marktplaats.nl answers an advert's short link; the image host serves the photos. A new
 * advert's pages may answer 404 for a while, and the edit form may be refused, as the test sets.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SiteStandIn
{
    public partial class Site
    {
        private const string SessionCookie = "MpSession";
        private const string TokenField = "nl.marktplaats.xsrf.token";
        private const string ApiUrl = "https://api.marktplaats.nl/v1/advertisements/";
        private const string ImageHost = "images.marktplaats.com";
        private const string ImagePath = "/api/v1/listing-mp-p/images/";

        private async Task<HttpResponseMessage> AnswerWww(HttpRequestMessage request, Session session)
        {
            var path = request.RequestUri.AbsolutePath;
            var get = request.Method == HttpMethod.Get;

            if (path == "/account/" && !get)
                return Login(Form(await Text(request)));
            if (path.StartsWith("/plaats/") && path.EndsWith("/view") && get)
                return Page(path.Split('/')[2]);
            if (session == null)
                return path.EndsWith(".json") ? Json(new JObject { ["error"] = "Niet ingelogd" }, HttpStatusCode.Unauthorized) : Redirect("https://www.marktplaats.nl/account/");

            if (path == "/mymp/profiel/index.html" && get)
                return Html($"<html><body><form><input name=\"postcode\" value=\"{session.Account.Postcode}\"><input name=\"phoneNumber\" value=\"{session.Account.PhoneNumber}\"></form></body></html>");
            if (path == "/my-account/sell/getItems.json" && get)
                return Items(session.Account, Form(request.RequestUri.Query));
            if (path == "/my-account/sell/findability.json" && !get)
                return Findability(session.Account, JArray.Parse(await Text(request)));
            if (path == "/my-account/sell/remove.json" && !get)
                return Remove(session, Form(await Text(request)));
            if (path == "/plaats/api/v1/images/upload" && !get)
                return await Upload(request.Content as MultipartContent);
            if (path.StartsWith("/plaats/") && path.EndsWith("/edit") && !get)
                return Edit(session.Account, path.Split('/')[2], Form(await Text(request)));
            return NotFound();
        }

        private HttpResponseMessage Login(System.Collections.Specialized.NameValueCollection form)
        {
            var account = FindAccount(form["email"], form["password"]);
            if (account == null)
                return Html("<html><body><div class=\"error\">Het e-mailadres of wachtwoord is onjuist.</div></body></html>");

            var id = Guid.NewGuid().ToString("N");
            var session = new Session { Account = account, Token = Guid.NewGuid().ToString("N") };
            lock (_lock)
                _sessions[id] = session;
            var answer = Html($"<html><body><form><input type=\"hidden\" name=\"{TokenField}\" value=\"{session.Token}\"></form></body></html>");
            answer.Headers.Add("Set-Cookie", $"{SessionCookie}={id}; path=/; HttpOnly");
            return answer;
        }

        private Account FindAccount(string email, string password)
        {
            lock (_lock)
                return Accounts.FirstOrDefault(x => x.Email == email && x.Password == password);
        }

        /// <summary>
        /// The seller's adverts, newest first, in batches numbered from 1; past the last an empty one.
        /// </summary>
        private HttpResponseMessage Items(Account account, System.Collections.Specialized.NameValueCollection query)
        {
            var number = int.Parse(query["batchNumber"]);
            var size = int.Parse(query["batchSize"]);
            lock (_lock)
                return Json(new JArray(Adverts.Where(x => x.Owner == account).Reverse().Skip((number - 1) * size).Take(size).Select(Row)));
        }

        private static JObject Row(Advert advert)
        {
            var modelType = (string)advert.Data.SelectToken("priceModel.modelType");
            return new JObject
            {
                ["itemId"] = advert.Id,
                ["title"] = WebUtility.HtmlEncode(advert.Title),
                ["price"] = advert.Data.SelectToken("priceModel.askingPrice"),
                ["priceType"] = modelType == "fixed" ? "FIXED" : modelType == "bidding" ? "FAST_BID" : "SEE_DESCRIPTION",
                ["biddingEnabled"] = advert.BiddingEnabled,
                ["categoryId"] = advert.Data["categoryId"],
                ["categoryName"] = advert.CategoryName,
                ["status"] = advert.Data["status"],
                ["dealerPackage"] = "NONE"
            };
        }

        private HttpResponseMessage Findability(Account account, JArray items)
        {
            lock (_lock)
                return Json(new JArray(items
                    .Where(x => Adverts.Any(a => a.Id == (string)x["itemId"] && a.Owner == account))
                    .Select(x => new JObject { ["itemId"] = x["itemId"] })));
        }

        private HttpResponseMessage Remove(Session session, System.Collections.Specialized.NameValueCollection form)
        {
            if (form[TokenField] != session.Token)
                return Json(new JObject { ["error"] = "Ongeldig formulier" }, HttpStatusCode.Forbidden);

            lock (_lock)
            {
                var removed = Adverts.RemoveAll(x => x.Id == form["itemId"] && x.Owner == session.Account);
                return Json(new JObject { ["removed"] = removed });
            }
        }

        private async Task<HttpResponseMessage> Upload(MultipartContent content)
        {
            var file = content?.FirstOrDefault(x => x.Headers.ContentDisposition?.Name?.Trim('"') == "files[]");
            if (file == null)
                return Json(new JObject { ["error"] = "Geen foto" }, HttpStatusCode.BadRequest);

            var id = AddImage(await file.ReadAsByteArrayAsync());
            return Json(new JObject { ["id"] = id.ToString(), ["url"] = ImageUrl(id) });
        }

        private HttpResponseMessage Edit(Account account, string id, System.Collections.Specialized.NameValueCollection form)
        {
            var advert = FindAdvert(id);
            if (advert == null || advert.Owner != account)
                return NotFound();

            lock (_lock)
            {
                if (EditRefusals > 0)
                {
                    EditRefusals--;
                    return Html("<html><body>Er ging iets mis</body></html>", HttpStatusCode.InternalServerError);
                }
                advert.ImageIds.Clear();
                advert.ImageIds.AddRange((form.GetValues("images.ids") ?? new string[0]).Select(long.Parse).Where(_images.ContainsKey));
            }
            return Html("<html><body>Opgeslagen</body></html>");
        }

        private HttpResponseMessage AnswerApi(HttpMethod method, string path, string body)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && method == HttpMethod.Post)
                return Create(JObject.Parse(body));

            var advert = parts.Length > 2 ? FindAdvert(parts[2]) : null;
            if (advert == null)
                return NotFound();
            if (parts.Length == 4 && parts[3] == "images" && method == HttpMethod.Get)
                return Json(ImagesOf(advert));
            if (parts.Length == 3 && method == HttpMethod.Get)
                return Json(ApiAdvert(advert));
            if (parts.Length == 3 && method.Method == "PATCH")
                return Patch(advert, JArray.Parse(body));
            return NotFound();
        }

        private HttpResponseMessage Create(JObject body)
        {
            var details = new JArray();
            void Require(bool present, string field, string message)
            {
                if (!present)
                    details.Add(new JObject { ["field"] = field, ["message"] = message });
            }
            Require(!string.IsNullOrEmpty((string)body["title"]), "title", "Vul een titel in.");
            Require(!string.IsNullOrEmpty((string)body["description"]), "description", "Vul een omschrijving in.");
            var categoryId = (long?)body["categoryId"] ?? 0;
            Require(_categories.ContainsKey(categoryId), "categoryId", "Kies een categorie.");
            Require(body.SelectToken("priceModel.modelType") != null, "priceModel", "Kies een prijstype.");
            Require(!string.IsNullOrEmpty((string)body.SelectToken("location.postcode")), "location.postcode", "Vul een geldige postcode in.");
            Account owner;
            lock (_lock)
                owner = Accounts.FirstOrDefault(x => x.SellerId == ((long?)body.SelectToken("seller.sellerId") ?? 0));
            Require(owner != null, "seller", "Onbekende verkoper.");
            if (details.Count > 0)
                return Json(new JObject { ["error"] = "Bad Request", ["details"] = details }, HttpStatusCode.BadRequest);

            var data = (JObject)body.DeepClone();
            data.Remove("_links");
            data.Remove("_embedded");
            data.Remove("itemId");
            var advert = new Advert { Id = "m" + NextId(), Owner = owner, CategoryName = _categories[categoryId], Data = data, PagesBeforeOnline = PagesBeforeOnline };
            lock (_lock)
                Adverts.Add(advert);
            return Json(ApiAdvert(advert), HttpStatusCode.Created);
        }

        /// <summary>
        /// Applies add and replace operations whose paths are JSON pointers, such as /priceModel/askingPrice.
        /// </summary>
        private HttpResponseMessage Patch(Advert advert, JArray operations)
        {
            lock (_lock)
                foreach (var operation in operations)
                {
                    var op = (string)operation["op"];
                    var names = ((string)operation["path"]).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    var parent = names.Take(names.Length - 1).Aggregate((JToken)advert.Data, (token, name) => token?[name]) as JObject;
                    if ((op != "add" && op != "replace") || parent == null || (op == "replace" && parent[names.Last()] == null))
                        return Json(new JObject { ["error"] = "Ongeldige bewerking " + operation["path"] }, HttpStatusCode.BadRequest);
                    parent[names.Last()] = operation["value"].DeepClone();
                }
            return Json(ApiAdvert(advert));
        }

        private JObject ApiAdvert(Advert advert)
        {
            var json = new JObject
            {
                ["_links"] = new JObject
                {
                    ["self"] = Href(ApiUrl + advert.Id),
                    ["mp:advertisement-images"] = Href(ApiUrl + advert.Id + "/images"),
                    ["mp:advertisement-website-link"] = Href("https://link.marktplaats.nl/" + advert.Number)
                },
                ["itemId"] = advert.Id
            };
            lock (_lock)
            {
                json.Merge(advert.Data.DeepClone());
                json["_embedded"] = new JObject { ["mp:advertisement-images"] = ImagesOf(advert) };
            }
            return json;
        }

        private JObject ImagesOf(Advert advert)
        {
            lock (_lock)
                return new JObject
                {
                    ["_links"] = new JObject { ["self"] = Href(ApiUrl + advert.Id + "/images") },
                    ["_embedded"] = new JObject
                    {
                        ["mp:advertisement-image"] = new JArray(advert.ImageIds.Select(id => new JObject
                        {
                            ["imageId"] = id,
                            ["status"] = "OK",
                            ["xlarge"] = Href(ImageUrl(id))
                        }))
                    }
                };
        }

        private static JObject Href(string href) => new JObject { ["href"] = href };

        /// <summary>
        /// The xlarge address of a photo; "$_86" in place of "$_85" gives the original.
        /// </summary>
        private static string ImageUrl(long id) => $"https://{ImageHost}{ImagePath}{id}/$_85.JPG";

        private HttpResponseMessage AnswerImage(string path)
        {
            var parts = path.Split('/');
            var bytes = path.StartsWith(ImagePath) && parts.Last() == "$_86.JPG" && long.TryParse(parts[parts.Length - 2], out var id) ? Image(id) : null;
            if (bytes == null)
                return NotFound();
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) };
        }

        private static HttpResponseMessage Redirect(string location)
        {
            var answer = new HttpResponseMessage(HttpStatusCode.Found);
            answer.Headers.Location = new Uri(location);
            return answer;
        }
    }
}
