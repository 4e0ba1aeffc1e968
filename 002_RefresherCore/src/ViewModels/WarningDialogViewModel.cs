/*
 * Presents the terms prompt. On non-PC platforms the constructor raises a confirm dialog showing
 * AgreementText, and the answer either runs the main view model's AcceptWarning command or exits
 * the app.
 */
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

      ConfirmConfig agreementConfig = new ConfirmConfig();
      agreementConfig.CancelText = "Annuleren";
      // DisplayName is assigned at the top of the constructor, so the title reads it already set.
      agreementConfig.Title = DisplayName;
      agreementConfig.OkText = "Akkoord";
      agreementConfig.Message = AgreementText;
      agreementConfig.OnConfirm = (x) => AgreementAnswer(x);

      UserDialogs.Instance.Confirm(agreementConfig);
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
