/*
 * Stand-in for the maker's credit server (refresher.example). Every request is a form with a tag:
 * login checks the pair and the program's version and answers the user's credits, credit date and
 * amount, donation and weekend right; advertupdated takes the amount from the credits (a negative
 * amount gives them back) and answers the user, or refuses with a message and leaves them when
 * they are fewer than the amount; processadvert, which carries no password, records
 * the advert it was sent for the account of its e-mail address. An unknown pair is refused. Nothing here gives credits, a donation or the weekend right: the test
 * does, on the Account.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace SiteStandIn
{
    public partial class Site
    {
        public const int ErrorUpdateAvailable = 1;
        public const int ErrorUpdateRequired = 2;
        public const int ErrorServerOffline = 3;

        /// <summary>
        /// A program older than this may not log in.
        /// </summary>
        public Version RequiredVersion { get; set; } = new Version(0, 0);

        /// <summary>
        /// A program older than this is told that an update is available.
        /// </summary>
        public Version LatestVersion { get; set; } = new Version(0, 0);

        public bool ServerOffline { get; set; }

        private HttpResponseMessage AnswerMaker(NameValueCollection form)
        {
            var tag = form["tag"];
            if (ServerOffline)
                return Status(tag, 0, ErrorServerOffline, "De server van de Marktplaats Refresher is in onderhoud, probeer het later nogmaals.");

            Account account;
            lock (_lock)
                account = tag == "processadvert" ? Accounts.FirstOrDefault(x => x.Email == form["email"]) : FindAccount(form["email"], form["password"]);
            if (account == null)
                return Status(tag, 0, 0, "Onbekend e-mailadres of onjuist wachtwoord.");

            switch (tag)
            {
                case "login":
                    var version = Version.Parse(form["version"]);
                    if (version < RequiredVersion)
                        return Status(tag, 0, ErrorUpdateRequired, "Er is een verplichte update, installeer deze om verder te gaan.");
                    return UserAnswer(tag, account, version < LatestVersion ? ErrorUpdateAvailable : 0);
                case "advertupdated":
                    var amount = int.Parse(form["amount"]);
                    lock (_lock)
                    {
                        if (amount > account.Credits)
                            return Status(tag, 0, 0, "Je credits zijn op.");
                        account.Credits -= amount;
                    }
                    return UserAnswer(tag, account, 0);
                case "processadvert":
                    lock (_lock)
                        ProcessedAdverts.Add(new ProcessedAdvert
                        {
                            Email = account.Email,
                            Title = WebUtility.HtmlDecode(form["title"]),
                            Advert = JObject.Parse(WebUtility.HtmlDecode(form["advert"])),
                            Confirmed = form["confirmed"] == "1"
                        });
                    return Status(tag, 1, 0, null);
            }
            return Status(tag, 0, 0, "Onbekende opdracht.");
        }

        private static HttpResponseMessage Status(string tag, int success, int error, string message)
        {
            return Json(new JObject { ["tag"] = tag, ["success"] = success, ["error"] = error, ["error_msg"] = message });
        }

        private HttpResponseMessage UserAnswer(string tag, Account account, int error)
        {
            lock (_lock)
                return Json(new JObject
                {
                    ["tag"] = tag,
                    ["success"] = 1,
                    ["error"] = error,
                    ["user"] = new JObject
                    {
                        ["credits"] = account.Credits,
                        ["creditdate"] = account.CreditDate.ToString("yyyy-MM-dd"),
                        ["creditamount"] = account.CreditAmount,
                        ["donated"] = account.Donated,
                        ["weekend"] = account.Weekend
                    }
                });
        }
    }
}
