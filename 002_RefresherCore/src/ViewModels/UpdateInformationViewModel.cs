/*
 * Builds the update prompt. The constructor picks the text by whether the update is mandatory and,
 * on platforms other than PC, shows a confirm dialog whose answer goes to UpdateAnswer. Accepting
 * opens the download page and exits; declining exits only when the update is mandatory.
 */
using System;
using Acr.UserDialogs;
using RefresherCore.Commands;

namespace RefresherCore.ViewModels {
  public abstract class UpdateInformationViewModel : WorkerViewModel {

    public bool Mandatory { get; set; }

    /// <summary>
    /// A call with no arguments binds here rather than to the optional-parameter constructor,
    /// leaving Mandatory false, the text null and no dialog shown.
    /// </summary>
    public UpdateInformationViewModel() {
      
    }
    public string UpdateAvailableText { get; set; }

    public UpdateInformationViewModel(bool mandatory = true) {
      DisplayName = "Update";
      Mandatory = mandatory;
      UpdateAvailableText = Mandatory
        ? "Voor Marktplaats Refresher is een verplichte update beschikbaar."
        : "Voor Marktplaats Refresher is een update beschikbaar.";

      if (MainViewModel.CurrentMainViewModel.GetPlatform() != Platform.PC) {

      ConfirmConfig updateConfig = new ConfirmConfig();
      updateConfig.CancelText = "Annuleren";
      updateConfig.Title = "Update";
      updateConfig.OkText = "Installeren";
      updateConfig.Message = UpdateAvailableText;
      updateConfig.OnConfirm = (x) => UpdateAnswer(x);

      UserDialogs.Instance.Confirm(updateConfig);
      }
    }

    protected void UpdateAnswer(bool accepted) {
      if (accepted)
      {
        MainViewModel.CurrentMainViewModel.OpenUrl(new Uri("http://refresher.example/"));
        MainViewModel.CurrentMainViewModel.Exit();
      }
      else if (Mandatory)
        MainViewModel.CurrentMainViewModel.Exit();
    }
  }
}
