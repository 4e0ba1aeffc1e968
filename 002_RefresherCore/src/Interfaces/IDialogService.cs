/*
 * The host's dialogs: a message to read, and a question whose answer goes to its OnConfirm.
 */
using Acr.UserDialogs;

namespace RefresherCore.Interfaces
{
    public interface IDialogService
    {
        void ShowInformationDialog(string message);
        void HandleDialog(ConfirmConfig dialog);
    }
}
