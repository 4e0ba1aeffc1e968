/*
 * The PC's dialogs, in message boxes as the adverts screen shows them: a message with OK, and a
 * question with an action answered yes or no.
 */
using System.Windows.Forms;
using Acr.UserDialogs;

namespace Marktplaats
{
    public class DialogService : RefresherCore.Classes.DialogService
    {
        public override void ShowInformationDialog(string message)
        {
            MessageBox.Show(message);
        }

        public override void HandleDialog(ConfirmConfig dialog)
        {
            var question = dialog.OnConfirm != null;
            var answer = MessageBox.Show(dialog.Message, dialog.Title, question ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
            if (question)
                dialog.OnConfirm(answer == DialogResult.Yes);
        }
    }
}
