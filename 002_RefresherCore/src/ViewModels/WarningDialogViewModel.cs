using Acr.UserDialogs;
using RefresherCore.Commands;
using Xamarin.Forms;

namespace RefresherCore.ViewModels
{
  public abstract class WarningDialogViewModel : WorkerViewModel {
    public WarningDialogViewModel() {
      DisplayName = "Voorwaarden";
      ShowWarning = true;

      if (MainViewModel.CurrentMainViewModel.GetPlatform() != Platform.PC) {

      ConfirmConfig updateConfig = new ConfirmConfig();
      updateConfig.CancelText = "Annuleren";
      updateConfig.Title = DisplayName;
      updateConfig.OkText = "Akkoord";
      updateConfig.Message = AgreementText;
      updateConfig.OnConfirm = (x) => AgreementAnswer(x);

      UserDialogs.Instance.Confirm(updateConfig);
      }
    }

    public string AgreementText => "test";

    public RelayCommand AcceptWarning { get; set; }
    public RelayCommand DeclineWarning { get; set; }

    private bool _showWarning;

    public bool ShowWarning
    {
      get { return _showWarning; }
      set {
        _showWarning = value;
        OnPropertyChanged("ShowWarning");
      }
    }

    private void AgreementAnswer(bool accepted) {
      if (accepted)
      {
        ((MainViewModel)MainViewModel.CurrentMainViewModel).AcceptWarning.Execute(null);
      }
      else 
        MainViewModel.CurrentMainViewModel.Exit();
    }

  }
}
