/*
 * Tracks the logged-in user's paid credits against the maker's server and exposes account flags
 * from WebsiteHandler.Instance.LoggedInUser. AdvertsUpdated posts the number of adverts just
 * updated, then copies the server's Credits and CreditDate back into the shared user.
 * ReloadCredits reuses it with an amount of 0 to refresh the values only.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using RefresherCore.Classes.Marktplaats;
using RefresherCore.Helpers;

namespace RefresherCore.Handlers
{
	public static class CreditsHandler
	{
		/// <summary>
		/// Reloads the credits.
		/// </summary>
		public static void ReloadCredits() {
			// The task is not awaited, so callers carry on before the new Credits and CreditDate
			// arrive.
			AdvertsUpdated( 0 );
		}

		/// <summary>
		/// Determines whether this instance [can update amount of adverts].
		/// </summary>
		/// <param name="amount">The amount.</param>
		/// <returns></returns>
		public static bool CanUpdateAmountOfAdverts( int amount ) {
			// An equal balance is enough: 3 credits allow an amount of 3.
			return WebsiteHandler.Instance.LoggedInUser.Credits >= amount;
		}

		/// <summary>
		/// Gets a value indicating whether this instance [use local caching].
		/// </summary>
		/// <value><c>true</c> if this instance [use local caching]; otherwise, <c>false</c>.</value>
		public static bool UseLocalCaching {
			// This needs both the UseLocalImages setting and a Donated value of at least 200.
			get { return Settings.UseLocalImages && WebsiteHandler.Instance.LoggedInUser.Donated >= 200; }
		}

		/// <summary>
		/// Gets a value indicating whether [out of credits].
		/// </summary>
		/// <value><c>true</c> if [out of credits]; otherwise, <c>false</c>.</value>
		public static bool OutOfCredits {
			get { return WebsiteHandler.Instance.LoggedInUser.OutOfCredits; }
		}

		/// <summary>
		/// Gets a value indicating whether [weekend allowed].
		/// </summary>
		/// <value><c>true</c> if [weekend allowed]; otherwise, <c>false</c>.</value>
		public static bool WeekendAllowed {
			get { return WebsiteHandler.Instance.LoggedInUser.WeekendAllowed; }
		}


		/// <summary>
		/// Taken when an update has been executed
		/// </summary>
		/// <param name="amount">The amount that has been updated</param>
		/// <returns></returns>
		public static async Task<bool> AdvertsUpdated( int amount ) {
			if ( WebsiteHandler.Instance.LoggedInUser.LoggedOn == false ) {
				return false;
			}
			HttpValueCollection values = new HttpValueCollection();
			values.Add( "tag", "advertupdated" );
			values.Add( "device", DeviceInformation.Device );
			values.Add( "email", WebsiteHandler.Instance.LoggedInUser.Email );
			values.Add( "password", WebsiteHandler.Instance.LoggedInUser.Password );
			values.Add( "amount", amount.ToString( ) );
			// The form sends the tag, the device, the account email and password, and the amount.
			string answer = await WebsiteHandler.Post( "https://refresher.example/index.php", values, PostType.HTML, null );
			// An empty answer, or JSON without a user object, leaves the credits as they were and
			// returns false.
			if ( answer != "" ) {
				string pass = WebsiteHandler.Instance.LoggedInUser.Password;
				UserHolder userHolder = JsonConvert.DeserializeObject<UserHolder>( answer );
				if ( userHolder != null && userHolder.user != null ) {
					// The check runs on the balance held before the server values are copied in.
					// With 5 credits and an amount of 3 it returns true, whatever the server now
					// reports.
					bool result = CanUpdateAmountOfAdverts( amount );
					WebsiteHandler.Instance.LoggedInUser.Credits = userHolder.user.Credits;
					WebsiteHandler.Instance.LoggedInUser.CreditDate = userHolder.user.CreditDate;
					return result;
				}
				pass = null;
				userHolder = null;
			}
			return false;
		}

	}
}
