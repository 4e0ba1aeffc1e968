/*
 * Groups advert refresh outcomes; the list constructor fills FailedAdverts with every advert whose
 * own UpdateResult is anything other than Succeeded.
 */
using System.Collections.Generic;
using System.Linq;

namespace RefresherCore.Classes
{
    public class AdvertsUpdatedResult
    {
        public AdvertsUpdatedResult()
        {
            Adverts = new List<Advertentie>();
            FailedAdverts = new List<Advertentie>();
        }
        public AdvertsUpdatedResult(Advertentie advert): this()
        {
            Adverts.Add(advert);
        }
        /// <summary>
        /// Adverts becomes the caller's own list, while FailedAdverts stays a new list; every
        /// advert needs a non-null AdvertUpdateResult or the filter throws.
        /// </summary>
        public AdvertsUpdatedResult(List<Advertentie> adverts): this()
        {
            Adverts = adverts;
            FailedAdverts.AddRange(adverts.Where(x => x.AdvertUpdateResult.UpdateResult != UpdateResult.Succeeded));
        }

        public List<Advertentie> Adverts { get; set; }
        public List<Advertentie> FailedAdverts { get; set; }
        public UpdateResult UpdateResult { get; set; }
    }
}
