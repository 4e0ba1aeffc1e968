/*
 * Names and values of the site's advert form: the price fields in the order the form reader walks
 * them, the free advert type, and the delivery options.
 */
namespace RefresherCore.Classes.Auction
{
    public static class AdvertDataConstants
    {
        public static readonly string[] PricingOptions = { "price.typeValue", "price.bidding", "price.value", "price.minimalBid" };
    }

    public enum AdvertType
    {
        GratisAdvertentie
    }

    public enum DeliveryOption
    {
        Ophalen,
        Verzenden,
        OphalenOfVerzenden
    }
}
