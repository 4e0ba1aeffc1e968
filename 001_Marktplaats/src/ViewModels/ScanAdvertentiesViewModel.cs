/*
 * An empty worker view model that adds nothing to WorkerViewModel.
 */
using RefresherCore;

namespace Marktplaats.ViewModels
{
    public class ScanAdvertentiesViewModel : WorkerViewModel
    {
        public ScanAdvertentiesViewModel()
        {

        }
    }
}
