/*
 * Builds the donation screen's text and a command that opens the donation page in a browser. The
 * constructor reads the logged-in user's next credit reset date and weekly credit amount, so a
 * user must be logged in before this view model is created. With showCreditMessage set, an
 * out-of-credits explanation is placed in front of the general text. Amount is a bindable string
 * with a preset value.
 */
using System;
using System.Threading;
using Acr.UserDialogs;
using RefresherCore.Commands;
using RefresherCore.Handlers;
using Xamarin.Forms;

namespace RefresherCore
{
    public abstract class DonateViewModel : WorkerViewModel
    {
        public RelayCommand DonatePayPalCommand { get; private set; }

        private string _donateText;

        /// <summary>
        /// The synchronization context of the thread that made the screen, set by the host.
        /// </summary>
        protected SynchronizationContext SyncContext { get; set; }

        public DonateViewModel(bool showCreditMessage = false)
        {
            // The reset date and credit amount are read once here; later changes to the user's
            // credits do not update this text.
            string welcome =  $"Om het programma een beetje exclusief te houden, werkt het programma met zogeheten credits. Elke advertentie die je omhoog plaatst kost 1 credit." +
                $"Op {LoginHandler.LoggedInUser.NextCreditDate} worden je credits gereset, en heb je er weer {LoginHandler.LoggedInUser.CreditAmount}. " +
                $"Dit aantal wordt mede bepaald door het bedrag dat je in totaal gedoneert hebt. Op basis van iemand z'n donatie krijgt iemand het exclusieve recht om net wat meer advertenties omhoog te plaatsen en andere kleinigheden." + Environment.NewLine +
                Environment.NewLine;
            // Opens with the out-of-credits question and ends with the welcome text, ready to be
            // placed in front of DonateText.
            string outOfCreditsText = "Credits op? Ik mag geen advertentie plaatsen? Wat is dit nou weer?! Trakteer me op een biertje en je kunt ineens veel meer! ;-)" + Environment.NewLine +
                Environment.NewLine +
                welcome;

            DisplayName = "Donaties";
            // The command ignores its parameter and always calls OpenDonateUrl; GetCommand
            // receives a null CanExecute predicate.
            DonatePayPalCommand = ((MainViewModel)MainViewModel.CurrentMainViewModel).GetCommand(param => OpenDonateUrl(), null);
            DonateText = "De Marktplaats Refresher heb ik veel tijd ingestopt om het te maken tot wat het nu is. Ik hoop dat het je bevalt, en dat het je al veel tijd bespaard heeft." +
                "Zo af en toe krijgt het programma een update in de vorm van een feature, een foutje dat gefixt wordt, of het moet aangepast worden i.v.m aanpassingen van marktplaats." +
                "Informatie en updates kun je vinden op de Facebook pagina! Updates zullen ook via een notificatie bekend gemaakt worden bij het starten van dit programma." +
                Environment.NewLine +
                Environment.NewLine +
                "Het ontwikkelen heeft me veel tijd gekost, en ook veel plezier gegeven. Mocht je m'n werk waarderen en je tijd bespaard hebben, dan stel ik een donatie op prijs." +
                Environment.NewLine +
                Environment.NewLine +
                "Doneren kan momenteel op 3 manieren, namelijk IDeal, Paypal, en de ouderwetse overschrijving. Tevens krijgen donateurs meer credits, en in de toekomst meer opties en mogelijkheden." + Environment.NewLine +
                "Meer info over doneren vind je op de website terug. Klik hiervoor op de knop 'Doneren' bovenin. Sowieso krijg je per gedoneerde euro 5 extra credits per week." +
                Environment.NewLine +
                Environment.NewLine +
                 "Alvast hartelijk dank voor je bijdrage, en dat je nog veel via Marktplaats mag verkopen zonder teveel moeite met omhoog plaatsen :-)!";
            // With showCreditMessage the result reads: out-of-credits opener, then the credits
            // explanation, then the general donation text.
            if (showCreditMessage)
            {
                DonateText = outOfCreditsText + DonateText;
            }
        }

        private void OpenDonateUrl()
        {
            Uri u = new Uri("http://donaties.example/index.php/doneren");

            // On PC the page opens through the main view model's OpenUrl; other platforms use
            // Device.OpenUri.
            if (MainViewModel.CurrentMainViewModel.GetPlatform() == Platform.PC)
                MainViewModel.CurrentMainViewModel.OpenUrl(u);
            else
                Device.OpenUri(u);
        }


        public string DonateText
        {
            get => _donateText;
            set
            {
                // Raises PropertyChanged on every set, so the prepend in the constructor goes
                // through the same notification as any later change.
                _donateText = value;
                OnPropertyChanged("DonateText");
            }
        }

        /// <summary>
        /// Stored as text with a preset of 7.50 using a dot separator; nothing in this class parses
        /// or validates it.
        /// </summary>
        private string _amount = "7.50";
        public string Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }
    }
}
