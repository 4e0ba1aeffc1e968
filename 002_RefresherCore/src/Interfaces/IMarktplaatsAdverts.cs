/*
 * A list of the user's adverts with a flag that says whether their images are shown.
 */
using System.Collections.ObjectModel;

namespace RefresherCore.Interfaces
{
    public interface IMarktplaatsAdverts
    {
        bool showImageBlock { get; set; }
        ObservableCollection<Advertentie> myMpListings { get; set; }
    }
}
