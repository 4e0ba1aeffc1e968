/*
 * Holds the fixed site addresses, request tags and error codes the program shares, plus the
 * running assembly's version.
 */
using System;
using System.Reflection;

namespace Marktplaats
{
    public static class Constants
    {
        public const string ProfileURL = "https://www.marktplaats.nl/mymp/profiel/index.html";
        public const string LoginUrl = "http://refresher.example";
        public const string MarktplaatsLoginHtml = "https://www.marktplaats.nl/account/";
        public const string RegisterTag = "register";
        public const string StatusTag = "status";
        public const string Device = "pcversion";
        public const string LoginTag = "login";
        public const string AdvertUpdatedTag = "advertupdated";
        /// <summary>
        /// Distinct integer codes for update and server states; each must stay unique so callers
        /// can tell them apart.
        /// </summary>
        public const int ErrorUpdateAvailable = 1;
        public const int ErrorUpdateRequired = 2;
        public const int ErrorServerOffline = 3;
        public const string AdvertBaseUrl = "https://www.marktplaats.nl/syi/plaatsAdvertentie.html/m/";
        public const string AdvertChangeBaseUrl = "http://www.marktplaats.nl/wijzigAdvertentie/m/";
        public const string PlaatsNieuweAdvertentieURL = "https://www.marktplaats.nl/syi/plaatsAdvertentie.html";
        /// <summary>
        /// Format string in which string.Format fills {0} with a value; for example, passing 12345
        /// yields the same address ending in /12345.
        /// </summary>
        public const string AdvertUrl = "http://link.marktplaats.nl/{0}";
        public const string DeleteAdvertUrl = "https://www.marktplaats.nl/mymp/removeAdvertisements.json";
        public const string FindAbilityBaseUrl = "https://www.marktplaats.nl/";
        public const string FindAbilityUrl = "https://www.marktplaats.nl/findability.json";

        /// <summary>
        /// Read from the executing assembly's metadata on every access, so it reports the version
        /// of this assembly, not of a caller.
        /// </summary>
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }
    }
}
