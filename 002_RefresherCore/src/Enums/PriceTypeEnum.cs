/*
 * Lists the price kinds an advert can have and gives each a Dutch display label through the
 * Translate extension method.
 */
namespace RefresherCore.Enums
{
	public static class PriceTypeEnum
	{
		public enum PriceType {
			FastBid,
			Fixed,
			MinBid,
			Notk,
			OnRequest,
			Exchange,
			Free,
			SeeDescription,
			Reserved
		}

		public static string Translate(this PriceType priceType ) {
			switch ( priceType ) {
				case PriceType.FastBid:
					return "Bieden";
				case PriceType.Fixed:
					return "Vaste prijs";
				case PriceType.MinBid:
					return "Min. bod";
				case PriceType.Notk:
					return "N.o.t.k";
				case PriceType.OnRequest:
					return "Op aanvraag";
				case PriceType.Exchange:
					return "Ruilen";
				case PriceType.Free:
					return "Gratis";
				case PriceType.SeeDescription:
					return "Zie omschrijving";
				case PriceType.Reserved:
					return "Gereserveerd";
			}
			// A value outside the listed members gets an empty label.
			return string.Empty;
		}
	}
}
