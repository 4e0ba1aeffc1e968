/*
 * The help screen: the questions that users ask about the program, each with its answer.
 */
using System.Collections.ObjectModel;
using RefresherCore.Classes;

namespace RefresherCore
{
    /// <summary>
    /// Its only shown state is the question list, which the constructor fills once.
    /// </summary>
    public abstract class HelpViewModel : WorkerViewModel
    {
        /// <summary>
        /// Because the class is abstract, this public constructor runs only as part of building a
        /// derived view model.
        /// </summary>
        public HelpViewModel()
        {
            DisplayName = "Veelgestelde vragen";
            // Six fixed questions in display order; only the credits one passes a QuestionType, so
            // the other five take whatever Question's two-argument constructor gives. The answers
            // restate rules kept in User: weekly credits through NextCreditDate and weekend bumps
            // for donors through WeekendAllowed. Changing those rules means changing this text
            // too.
            Questions = new ObservableCollection<Question>
            {
                new Question("Wat doet de Marktplaats Refresher?",
                    "Hij plaatst je advertenties opnieuw, zodat ze weer bovenaan staan. De nieuwe advertentie krijgt dezelfde titel, omschrijving, prijs en foto's, en de oude wordt daarna verwijderd."),
                new Question("Wat zijn credits?",
                    "Elke advertentie die je omhoog plaatst kost 1 credit. Je credits worden elke week weer aangevuld. Zijn ze op, dan kun je pas na die datum weer advertenties omhoog plaatsen.",
                    QuestionType.Belangrijk),
                new Question("Wat krijg ik als ik doneer?",
                    "Donateurs krijgen meer credits per week, mogen ook in het weekend advertenties omhoog plaatsen en kunnen de foto's van hun advertenties op hun computer bewaren."),
                new Question("Wat is 'verwijder eerst'?",
                    "Dan wordt de oude advertentie verwijderd voordat de nieuwe geplaatst wordt, in plaats van erna."),
                new Question("Hoe werkt automatisch omhoog plaatsen?",
                    "Selecteer de advertenties (of geen, dan worden ze allemaal gedaan) en zet het automatisch omhoog plaatsen aan. Bij de instellingen kies je of dat elk aantal minuten gebeurt of op vaste tijden, zoals 08:00;13:00;18:00. Het programma moet daarvoor blijven openstaan."),
                new Question("Waar blijven de foto's van mijn advertenties?",
                    "Bij het omhoog plaatsen worden de foto's van je advertentie in een map op je computer gezet en daarvandaan opnieuw geplaatst. Met 'Verwijder advertentie-foto's (van PC)' of bij de instellingen ruim je die mappen op.")
            };
        }

        /// <summary>
        /// Get-only, so the same collection instance stays bound for the view model's whole
        /// lifetime.
        /// </summary>
        public ObservableCollection<Question> Questions { get; }
    }
}
