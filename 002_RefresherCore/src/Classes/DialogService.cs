/*
 * Abstract dialog base that a platform implements: a plain information message, or a confirm
 * dialog built from a ConfirmConfig.
 */
using Acr.UserDialogs;
using RefresherCore.Interfaces;

namespace RefresherCore.Classes
{
    public abstract class DialogService : IDialogService
    {
        public abstract void ShowInformationDialog(string message);

        public abstract void HandleDialog(ConfirmConfig dialog);
    }
}
