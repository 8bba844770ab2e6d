/*
 * Asks the user to confirm logging out. On "Yes" it logs the event, replaces the session settings
 * and user with fresh objects, and rebuilds the shell. A Task reports the user's choice back to
 * the caller.
 */
using Launchpad.GALVADOR.Models;
using Launchpad.LIB.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Code
{
    public static class Logout
    {
        /// <summary>
        /// Returns immediately. The Task completes only after the user answers the dialog.
        /// </summary>
        public static Task<bool> LogoutSession()
        {
            // Bridges the dialog callback on the main thread to a Task the caller can await from
            // any thread.
            var retVal = new TaskCompletionSource<bool>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The wording depends on whether a mission is selected, meaning MissionId greater
                // than zero.
                var message = App.SessionSettings.MissionId > 0 ? "Close select mission and log out?" : "Close session and log out?";
                if (await Shell.Current.DisplayAlert("Log out", message, "Yes", "Cancel"))
                {
                    // The log line is written before SessionUser is replaced, so it still has the
                    // email.
                    FileIO.LogEvent(App.SessionUser.Email + " logged out");
                    //clear settings from session
                    App.SessionSettings = new MissionSettings();
                    //clear log in creds
                    App.SessionUser = new UserModel();

                    // A new AppShell discards the previous navigation stack and pages.
                    Application.Current.MainPage = new AppShell();
                    retVal.SetResult(true);
                }
                else
                {
                    retVal.SetResult(false);
                }
            });

            return retVal.Task;
        }
    }
}
