/*
 * Logs the user in, in three steps, and only after all three is the user LoggedOn. First the
 * maker's server, which knows the pair, tells whether this version may still be used and gives the
 * credits, credit date and amount, donation and weekend right. Then the marketplace, whose session
 * the other calls to its www site carry and whose form token removals send. Last the profile page,
 * for the postcode and phone number that a re-posted advert gets. Login returns why it failed, or
 * an empty text.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Flurl.Http;
using HtmlAgilityPack;
using Marktplaats;
using Newtonsoft.Json;

namespace RefresherCore.Handlers
{
    public static class LoginHandler
    {
        private const string TokenField = "nl.marktplaats.xsrf.token";

        public static User LoggedInUser => WebsiteHandler.Instance.LoggedInUser;

        public static void ThrowExceptionIfOffline()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                throw new OfflineException();
        }

        /// <summary>
        /// The same login again, with the user's stored e-mail address and password.
        /// </summary>
        public static Task<string> RelogIn()
        {
            return Login(LoggedInUser.Email, LoggedInUser.Password);
        }

        public static async Task<string> Login(string email, string password)
        {
            ThrowExceptionIfOffline();

            User user = LoggedInUser;
            user.Logout();
            user.Email = email;
            user.Password = password;

            var values = new HttpValueCollection
            {
                { "tag", Constants.LoginTag },
                { "device", DeviceInformation.Device },
                { "email", email },
                { "password", password },
                { "version", Constants.Version.ToString() }
            };
            string answer = await WebsiteHandler.Post(Constants.LoginUrl, values);
            UserHolder server = null;
            try
            {
                server = JsonConvert.DeserializeObject<UserHolder>(answer);
            }
            catch (JsonException)
            {
                // An answer that is no JSON, such as an error page, is no answer.
            }
            if (server == null)
                return "De server van de Marktplaats Refresher is niet bereikbaar, probeer het later nogmaals.";

            // An available update is only announced; a required one ends the login, as do an
            // offline server and a refusal.
            if (server.Error == Constants.ErrorUpdateRequired || server.Error == Constants.ErrorUpdateAvailable)
            {
                var main = (MainViewModel)MainViewModel.CurrentMainViewModel;
                MainViewModel.CurrentMainViewModel.SetActiveWorkspace(main.GetUpdateInformationViewModel(server.Error == Constants.ErrorUpdateRequired));
            }
            if (server.Success == 0 || server.user == null || server.Error == Constants.ErrorUpdateRequired || server.Error == Constants.ErrorServerOffline)
                return server.Error_msg;

            user.Credits = server.user.Credits;
            user.CreditDate = server.user.CreditDate;
            user.CreditAmount = server.user.CreditAmount;
            user.Donated = server.user.Donated;
            user.Weekend = server.user.Weekend;

            try
            {
                var page = new HtmlDocument();
                var loginAnswer = await Constants.MarktplaatsLoginHtml.AllowAnyHttpStatus().PostUrlEncodedAsync(new { email, password });
                page.LoadHtml(loginAnswer.ConvertToText());
                user.TokenID = InputValue(page, TokenField);
                if (string.IsNullOrEmpty(user.TokenID))
                {
                    var reason = page.DocumentNode.Descendants().FirstOrDefault(x => x.GetAttributeValue("class", "") == "error");
                    return reason != null ? reason.InnerText.Trim() : "Inloggen bij Marktplaats is mislukt.";
                }

                page.LoadHtml(await Constants.ProfileURL.GetStringAsync());
                user.UserProfileData.Postcode = InputValue(page, "postcode");
                user.UserProfileData.PhoneNumber = InputValue(page, "phoneNumber");
            }
            catch (FlurlHttpException)
            {
                return "Marktplaats is niet bereikbaar, probeer het later nogmaals.";
            }

            user.LoggedOn = true;
            return string.Empty;
        }

        private static string InputValue(HtmlDocument page, string name)
        {
            return page.DocumentNode.Descendants("input").FirstOrDefault(x => x.GetAttributeValue("name", "") == name)?.GetAttributeValue("value", "");
        }
    }
}
