/*
 * Exposes the RefresherCore advanced options view model under this project's namespace, unchanged.
 */
using RefresherCore;
using RefresherCore.ViewModels;

namespace Marktplaats.ViewModels
{
    public class AdvancedOptionsViewModel : RefresherCore.ViewModels.AdvancedOptionsViewModel
    {
        public AdvancedOptionsViewModel() : base()
        {
        }
    }
}
