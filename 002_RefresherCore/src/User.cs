/*
 * The user of the program: the pair they log in with, what logging in gave (the session's form
 * token, the profile, and the credits, donation and weekend right that the maker's server keeps),
 * and their adverts. Each bump costs a credit; a user without credits, or without the right to
 * bump at the weekend when it is weekend, is out of credits. Donors may bump at the weekend.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl.Http;
using Marktplaats;
using PCLStorage;
using RefresherCore.Handlers;

namespace RefresherCore
{
    public class User
    {
        public class ProfileData
        {
            public string Postcode { get; set; }
            public string PhoneNumber { get; set; }
        }

        public bool LoggedOn { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The form token of the marketplace session, which removals send.
        /// </summary>
        public string TokenID { get; set; }

        public int Credits { get; set; }

        /// <summary>
        /// The day the credits were last reset to CreditAmount; they are reset weekly.
        /// </summary>
        public DateTime CreditDate { get; set; }

        public int CreditAmount { get; set; }

        public DateTime NextCreditDate => CreditDate.AddDays(7);

        /// <summary>
        /// In cents.
        /// </summary>
        public int Donated { get; set; }

        /// <summary>
        /// Whether the maker's server lets this user bump at the weekend.
        /// </summary>
        public bool Weekend { get; set; }

        public bool WeekendAllowed => Weekend || Donated > 0 || (DateTime.Now.DayOfWeek != DayOfWeek.Saturday && DateTime.Now.DayOfWeek != DayOfWeek.Sunday);

        public bool OutOfCredits => Credits < 1 || !WeekendAllowed;

        public bool UseLocalCaching => CreditsHandler.UseLocalCaching;

        /// <summary>
        /// Only a user who keeps the photos on this machine has them downloaded when the adverts
        /// load; a bump fetches the photos it needs itself.
        /// </summary>
        public bool CanProcessImages => UseLocalCaching;

        public ProfileData UserProfileData { get; set; } = new ProfileData();

        public ObservableCollection<Advertentie> Adverts { get; set; } = new ObservableCollection<Advertentie>();

        /// <summary>
        /// The user's own folder in the local storage, ending with a separator.
        /// </summary>
        public string GetUserDirectory => Path.Combine(FileSystem.Current.LocalStorage.Path, Email ?? string.Empty) + Path.DirectorySeparatorChar;

        public async Task<bool> RootFolderExists()
        {
            return await FileSystem.Current.LocalStorage.CheckExistsAsync(GetUserDirectory) == ExistenceCheckResult.FolderExists;
        }

        /// <summary>
        /// Ends the marketplace session by expiring its cookies and clears what logging in filled.
        /// The e-mail address and password stay, so that RelogIn can log in again, and so do the
        /// adverts, which loading fills and the next load replaces.
        /// </summary>
        public void Logout()
        {
            var site = new Uri(Constants.FindAbilityBaseUrl);
            var client = FlurlHttp.GlobalSettings.FlurlClientFactory.Get(site);
            client.Cookies.Clear();
            var jar = (client.HttpMessageHandler as HttpClientHandler)?.CookieContainer;
            if (jar != null)
                foreach (Cookie cookie in jar.GetCookies(site))
                    cookie.Expired = true;

            LoggedOn = false;
            TokenID = null;
            Credits = 0;
            CreditDate = default(DateTime);
            CreditAmount = 0;
            Donated = 0;
            Weekend = false;
            UserProfileData = new ProfileData();
        }
    }
}
