/*
 * Deletes marketplace adverts for the logged-in user by posting each advert's id to the site's
 * remove endpoint, singly or for a whole collection. DeleteAdvertExecute does the work, and the
 * other two methods call it. It reads the shared WebsiteHandler.Instance.LoggedInUser for the
 * logon state and the xsrf token, so a logon must happen first. A caller can pass an IProgress to
 * receive a percentage and a Dutch status text after each post. The AdvertProcessed delegate lets
 * a loader hand each advert to a caller along with a source that can cancel loading.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RefresherCore.Classes.Marktplaats;
using RefresherCore.Enums;
using RefresherCore.Helpers;

namespace RefresherCore.Handlers
{
	public static partial class AdvertsHandler
	{
		/// <summary>
		/// The delegate for loading adverts
		/// </summary>
		/// <param name="advert">The advert that has been loaded</param>
		/// <param name="cancellationTokenSource">The cancellation token that can be used to stop the loading operation</param>
		public delegate void AdvertProcessed( Advertentie advert, CancellationTokenSource cancellationTokenSource );

		/// <summary>
		/// Deletes an advert without notifying the changes
		/// </summary>
		/// <param name="advert">The advert.</param>
		public static async Task SilentDeleteAdvertExecute( Advertentie advert ) {
			// This passes no progress and doNotify false, so nothing is reported, and the boolean
			// result is dropped.
			await DeleteAdvertExecute( advert, null, 1, 1, false );
		}

		/// <summary>
		/// Deletes the given adverts with notifying the changes
		/// </summary>
		/// <param name="adverts">The adverts.</param>
		/// <param name="progress">The progress.</param>
		/// <param name="advertNumber">The advert number.</param>
		/// <param name="maxAdverts">The maximum of adverts.</param>
		/// <param name="doNotify">If set to <c>true</c> [do notify].</param>
		/// <returns></returns>
		public static async Task<bool> DeleteAdvertsExecute( ObservableCollection<Advertentie> adverts, IProgress<Tuple<int, string>> progress, int advertNumber = 1, int maxAdverts = 1, bool doNotify = true ) {
			// Each advert gets the next number. Deletion stops at the first advert that returns
			// false, and the method then returns false. An empty collection returns true without
			// sending any request.
			foreach ( Advertentie advert in adverts ) {
				if ( await DeleteAdvertExecute( advert, progress, advertNumber++, maxAdverts, doNotify ) == false ) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Deletes the advert with notifying changes
		/// </summary>
		/// <param name="advert">The advert that needs to be deleted</param>
		/// <param name="progress">The progress method to update</param>
		/// <param name="advertNumber">The advert number</param>
		/// <param name="maxAdverts">The maximum of adverts</param>
		/// <param name="doNotify">If set to <c>true</c> [do notify]</param>
		/// <returns></returns>
		public static async Task<bool> DeleteAdvertExecute( Advertentie advert, IProgress<Tuple<int, string>> progress, int advertNumber = 1, int maxAdverts = 1, bool doNotify = true ) {
			// Nothing is posted unless the user is logged on and the advert has a DeleteAdvertItem
			// id. If either is missing, the method returns false and reports no progress.
			if ( WebsiteHandler.Instance.LoggedInUser.LoggedOn == false || advert.DeleteAdvertItem == null ) {
				return false;
			}

			// The form carries the item id, the logged-in user's TokenID under the site's xsrf
			// field name, and a fixed close reason.
			HttpValueCollection values = new HttpValueCollection();
			values.Add( "itemId", advert.DeleteAdvertItem.ToString() );
			values.Add( "nl.marktplaats.xsrf.token", WebsiteHandler.Instance.LoggedInUser.TokenID );
			values.Add( "closeAdReason", "BULK_DELETE" );

			// The post sends values as form-encoded pairs with cookies enabled, and the code waits
			// on it synchronously. Only a null response counts as failure, so any response that
			// comes back is treated as a deletion.
			HttpResponseMessage message = "https://www.marktplaats.nl/my-account/sell/remove.json".EnableCookies().PostAsync( new FormUrlEncodedContent( values.ToKeyValuePairList() ) ).GetAwaiter().GetResult();

			if ( message != null ) {
				if ( doNotify && progress != null ) {
					// The multiply happens before the integer division. With maxAdverts 3 and
					// advertNumber 2 this gives 200 / 3 = 66, and the last advert gives 100.
					progress.Report( new Tuple<int, string>( 100 * advertNumber / maxAdverts, string.Format( "{0}/{1} verwijderd", advertNumber, maxAdverts ) ) );
				}
				return true;
			} else {
				if ( doNotify && progress != null ) {
					progress.Report( new Tuple<int, string>( 100 * advertNumber / maxAdverts, string.Format( "{0}/{1} verwijderen mislukt", advertNumber, maxAdverts ) ) );
				}
			}
			return false;
		}

	}
}
