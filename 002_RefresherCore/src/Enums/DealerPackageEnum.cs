/*
 * The dealer package of an advert as the site names it.
 */
namespace RefresherCore.Enums
{
	public static class DealerPackageEnum
	{
		public enum DealerPackage {
			None,
			Basic
		}
	}
}
