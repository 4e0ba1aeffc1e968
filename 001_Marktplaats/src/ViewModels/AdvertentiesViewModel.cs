/*
 * Supplies desktop implementations of the base view model's hooks: message boxes, the temporary
 * path, file writes and reads, folder moves and dialog handling. The constructor registers the
 * instance with AdvertsHandler, and a finished update reloads the advert list.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using RefresherCore;
using RefresherCore.Classes;
using RefresherCore.Handlers;
using RefresherCore.Interfaces;

namespace Marktplaats.ViewModels
{
    public class AdvertentiesViewModel : RefresherCore.AdvertentiesViewModel, IAdvertentiesView
    {
        public AdvertentiesViewModel() : base()
        {
            AdvertsHandler.AdvertentiesViewModel = this;
        }

        /// <summary>
        /// Shows a notice that pushing adverts up at weekends is kept for donors, then opens the
        /// donate window with false.
        /// </summary>
        public override void WeekendNotAllowed()
        {
            System.Windows.Forms.MessageBox.Show("Om het een beetje exclusiever te houden voor donateurs is het niet mogelijk dat je in het weekend advertenties omhoog plaatst");
            MainViewModel.ShowDonateWindow(false);
        }

        public override void ShowOutOfCreditsDonateWindow()
        {
            //No need for message MainViewModel will show the donate message and ask
            MainViewModel.CurrentMainViewModel.SetActiveWorkspace(MainViewModel.CurrentMainViewModel.GetDonateWindow(true));
        }

        public override void RefreshFailed(string message)
        {
            System.Windows.Forms.MessageBox.Show(message);
        }

        public override string TemporaryPath()
        {
            return Path.GetTempPath();
        }

        public override void AdvertsUpdated(AdvertsUpdatedResult updateResult)
        {
            LaadAdvertentiesDelegate();
        }

        public override void NotifyUser(string message)
        {
            System.Windows.Forms.MessageBox.Show(message);
        }

        /// <summary>
        /// Writes folder/filename.extension; for example, "photo" and "jpg" give photo.jpg in the
        /// folder. It always returns an empty string.
        /// </summary>
        public override string WriteByteArrayToFile(string folder, string filename, string extension, byte[] byteStream)
        {
            File.WriteAllBytes(Path.Combine(folder, filename + "." + extension), byteStream);
            return string.Empty;
        }

        /// <summary>
        /// Returns a read-only stream that the caller must dispose; a missing file throws.
        /// </summary>
        public override Stream FileStreamForFile(string file)
        {
            return File.Open(file, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Directory.Move throws if the destination already exists.
        /// </summary>
        public override void Move(string sourceDirectory, string destinationDirectory)
        {
            Directory.Move(sourceDirectory, destinationDirectory);
        }

        /// <summary>
        /// Shows a message and stops when the folder does not exist yet; otherwise the shell opens
        /// the folder.
        /// </summary>
        protected override void OpenAdvertentieFotosExecute(object obj)
        {
            var path = SelectedAdvertentie.Folder;
            if (!Directory.Exists(path))
            {
                System.Windows.Forms.MessageBox.Show("Er zijn nog geen foto's gedownload voor deze advertentie. Laad de advertenties opnieuw in om de map aan te maken.");
                return;
            }
            Process.Start(path);
        }

        /// <summary>
        /// While auto-refreshing, no box is shown and the message only becomes the progress text,
        /// so unattended runs never wait on the user. OnConfirm is invoked only on Yes, so with the
        /// OK button it is never called.
        /// </summary>
        void IAdvertentiesView.HandleDialog(UserDialog dialog)
        {
            if (!CurrentAutoRefreshConfiguration.AutoRefreshing)
            {
                if (System.Windows.Forms.MessageBox.Show(dialog.Message, dialog.Title, dialog.UseYesNo ? System.Windows.Forms.MessageBoxButtons.YesNo : System.Windows.Forms.MessageBoxButtons.OK) == System.Windows.Forms.DialogResult.Yes)
                {
                    dialog.OnConfirm.Invoke(true);
                }
            }
            else
            {
                ProgressText = dialog.Message;
            }
        }


    }
}
