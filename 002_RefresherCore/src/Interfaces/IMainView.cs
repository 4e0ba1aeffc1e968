/*
 * What the core asks of the program that hosts it: the platform, pages in a browser, the
 * workspaces it shows, the window itself, timers and the donate screen.
 */
using System;
using RefresherCore.Classes;

namespace RefresherCore.Interfaces
{
    public interface IMainView
    {
        Platform GetPlatform();
        void OpenUrl(Uri uri);
        void Exit();
        void ResetEffect();
        void MinimizeWindow();
        void SetActiveWorkspace(WorkerViewModel workspace);
        void CloseOtherInstances(WorkerViewModel workspace);
        void CloseAllWindows();
        void OnWorkspaceRequestClose(object sender, EventArgs e);
        ITimerService CreateTimer();
        DonateViewModel GetDonateWindow(bool showCreditMessage);
    }
}
