/*
 * Holds the listings in an ObservableCollection, which raises change notifications when items are
 * added or removed, plus a display flag.
 */
using System.Net.Http;

using Xamarin.Forms;

using HtmlAgilityPack;
using Flurl.Http;
using System.Collections.ObjectModel;

namespace RefresherCore
{
    public class MarktplaatsAdverts : RefresherCore.Interfaces.IMarktplaatsAdverts
    {
		public bool showImageBlock { get; set; }
        public ObservableCollection<Advertentie> myMpListings { get; set; }
    }
}
