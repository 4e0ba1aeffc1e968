/*
 * What's new, shown once after the program was updated.
 */

namespace Marktplaats.ViewModels
{
    public class WhatsNewViewModel : RefresherCore.WhatsNewViewModel
    {
        public WhatsNewViewModel()
        {
            DisplayName = "Wat is er nieuw";
            Text = $"De Marktplaats Refresher is bijgewerkt naar versie {Constants.Version}.";
        }

        public string Text { get; }
    }
}
