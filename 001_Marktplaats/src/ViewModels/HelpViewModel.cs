/*
 * A help view model that adds nothing beyond its RefresherCore base class.
 */
using RefresherCore.ViewModels;

namespace Marktplaats.ViewModels
{
    public class HelpViewModel : RefresherCore.HelpViewModel
    {
        public HelpViewModel() : base() { }
    }
}
