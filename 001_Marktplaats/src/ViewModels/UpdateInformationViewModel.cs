/*
 * The update notice on PC: install opens the download page and ends the program; cancel ends a
 * mandatory update too and otherwise closes the notice.
 */
using RefresherCore.Commands;

namespace Marktplaats.ViewModels
{
    public class UpdateInformationViewModel : RefresherCore.ViewModels.UpdateInformationViewModel
    {
        public UpdateInformationViewModel(bool mandatory) : base(mandatory)
        {
            var main = (RefresherCore.MainViewModel)RefresherCore.MainViewModel.CurrentMainViewModel;
            InstallCommand = main.GetCommand(param => UpdateAnswer(true), null);
            CancelCommand = main.GetCommand(param =>
            {
                UpdateAnswer(false);
                CloseCommand.Execute(null);
            }, null);
        }

        public RelayCommand InstallCommand { get; }

        public RelayCommand CancelCommand { get; }
    }
}
