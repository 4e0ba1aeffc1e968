/*
 * The start-up warning on PC: its buttons accept or decline through the main view model.
 */
namespace Marktplaats.ViewModels
{
    public class WarningDialogViewModel : RefresherCore.ViewModels.WarningDialogViewModel
    {
        public WarningDialogViewModel(MainViewModel main)
        {
            AcceptWarning = main.GetCommand(param => main.AcceptWarning.Execute(param), null);
            DeclineWarning = main.GetCommand(param => main.DeclineWarning.Execute(param), null);
        }
    }
}
