/*
 * The status of an advert as the site names it; anything the site calls otherwise is Unknown.
 */
namespace RefresherCore.Enums
{
	public static class StatusEnum
	{
		public enum Status {
			Active,
			Expiring,
			Unknown
		}
	}
}
