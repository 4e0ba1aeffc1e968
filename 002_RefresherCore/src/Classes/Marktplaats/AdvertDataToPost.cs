/*
 * The form values of an advert to post through the site's form, starting from its category, and
 * the title and description that are put back on the new advert afterwards.
 */
namespace RefresherCore.Classes.Marktplaats
{
    public class AdvertDataToPost
    {
        public AdvertDataToPost(Advertentie advert)
        {
            AdvertisementAttributes = new HttpValueCollection { { "categoryId", advert.CategoryId.ToString() } };
        }

        public HttpValueCollection AdvertisementAttributes { get; }
    }

    public class AdvertTitleDataToPost
    {
        public HttpValue Title { get; set; } = new HttpValue("title", string.Empty);

        public HttpValue Description { get; set; } = new HttpValue("description", string.Empty);
    }
}
