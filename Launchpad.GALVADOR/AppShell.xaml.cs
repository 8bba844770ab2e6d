/*
 * Registers named navigation routes to page types and handles the flyout log-out item: after the
 * user confirms, it logs the event, resets the session settings and user, swaps in a fresh shell
 * and navigates to the home route.
 */
using Syncfusion.SfBusyIndicator.XForms;
using System;
using Launchpad.GALVADOR.Views;
using Xamarin.Forms;
using Launchpad.GALVADOR.Code;
using Launchpad.LIB.Models;

namespace Launchpad.GALVADOR
{
    public partial class AppShell : Shell
    {
        #region CONSTRUCTOR
        public AppShell()
        {
            InitializeComponent();

            Routing.RegisterRoute("MissionsPage", typeof(MissionsPage));
            Routing.RegisterRoute("FomPage", typeof(FomPage));
            Routing.RegisterRoute("FlightEntryPage", typeof(FlightEntryPage));
            Routing.RegisterRoute("DownloadMissionPage", typeof(DownloadMissionPage));
            Routing.RegisterRoute("ChecklistManagerPage", typeof(ChecklistManagerPage));
            // FomPage is also registered under a nested route path, so both routes open the same
            // page type.
            Routing.RegisterRoute("shellFieldOps/shellMission/shellFOM", typeof(FomPage));
        }
        #endregion

        #region LOGOUT
        async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // A MissionId above zero counts as a selected mission and changes only the prompt
            // wording.
            var prompt = App.SessionSettings.MissionId > 0
                ? "Close selected mission and log out?"
                : "Close session and log out?";

            if (await Shell.Current.DisplayAlert("Log out", prompt, "Yes", "Cancel"))
            {
                // Logged before the session user is replaced, so the outgoing email is recorded.
                FileIO.LogEvent(App.SessionUser.Email + " logged out");
                App.SessionSettings = new Models.MissionSettings();
                App.SessionUser = new UserModel();
                // Shell.Current now refers to this new shell, so the following two lines act on it
                // rather than the old one.
                Application.Current.MainPage = new AppShell();
                Shell.Current.FlyoutIsPresented = false;
                await Shell.Current.GoToAsync("//HomePage");
            }
        }
        #endregion
    }
}
