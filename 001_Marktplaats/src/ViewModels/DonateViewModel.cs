/*
 * Stores the constructing thread's synchronization context, which is null outside the UI thread,
 * for the base class.
 */
using System.Threading;

namespace Marktplaats.ViewModels
{
    public class DonateViewModel : RefresherCore.DonateViewModel
    {
        public DonateViewModel(bool showCreditMessage) : base(showCreditMessage)
        {
            SyncContext = SynchronizationContext.Current;
        }
    }
}
