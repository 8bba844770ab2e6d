/*
 * Shows the signed-in user's missions and lets one be picked as the active mission held in
 * App.SessionSettings. When online the list is fetched from the server and cached to
 * missionlist.json; when offline it is restored from that cache. OnAppearing and pull-to-refresh
 * run LoadContent, which fills the list, marks the mission matching the session settings and
 * applies the status filter chosen by the switch. Tapping an item runs LoadMission, which either
 * activates a mission whose folder already exists or offers to initialise it from the server and
 * opens DownloadMissionPage. Swipe events record the swiped mission's folder name so the remove
 * action can delete its local data.
 */
using Launchpad.GALVADOR.Code;
using Launchpad.GALVADOR.Models;
using Launchpad.GALVADOR.Popups;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MissionsPage : ContentPage
    {
        // Set this to check for changes when appearing
        private static string _currentUser = "";
        /// <summary>
        /// Replaced rather than edited on each load, so the list view's ItemsSource is set again
        /// afterwards; an empty list makes OnAppearing reload.
        /// </summary>
        private List<MissionExchange> _listMissions = new List<MissionExchange>();
        /// <summary>
        /// Shared by LoadContent and LoadMission; each builds a new popup and closes it by setting
        /// IsOpen to false.
        /// </summary>
        private SfPopupLayout busyPopup;
        /// <summary>
        /// Holds -1 while no item is swiped; set on swipe start and cleared on swipe reset.
        /// </summary>
        private int _sfvMissionIndex = -1;
        /// <summary>
        /// Built as "FOM_" plus id and issue, so mission 42 issue 3 gives "FOM_42_3"; empty after a
        /// swipe reset.
        /// </summary>
        private string _swipedMissionFolder = "";

        public MissionsPage()
        {
            InitializeComponent();
            // Sent by DownloadMissionPage when its download finishes; the flyout is opened so the
            // user can go on to Field Operations.
            MessagingCenter.Subscribe<DownloadMissionPage>(this, "MissionDownloaded", (sender) =>
            {
                DisplayAlert("Download complete", "Select Field Operations from the menu to continue.", "OK");
                Shell.Current.FlyoutIsPresented = true;
            });
            // The message carries the closed mission's id. That entry is marked Closed, every
            // selection mark is cleared and the session settings are replaced, so no mission is
            // active afterwards.
            MessagingCenter.Subscribe<ClosePage, long>(this, "MissionClosed", (sender, missionId) =>
            {
                _listMissions.Find(m => m.IdMission == missionId).MissionStatus = (int)MissionState.Closed;
                foreach (MissionExchange ml in _listMissions)
                {
                    ml.IsSelected = false;
                }
                App.SessionSettings = new MissionSettings();
            });
        }

        /// <summary>
        /// Fetches or restores the mission list, binds it, marks the active mission and reapplies
        /// the filter. It is awaited by pull-to-refresh and started from OnAppearing.
        /// </summary>
        private async Task LoadContent()
        {
            LabelBottomMessage.IsVisible = false;
            LabelBottomMessage.Text = "";
            LabelTopMessage.Text = "";

            busyPopup = BusyPopup.MakeBusyPopup(true, "Refreshing...", true, false, AnimationTypes.HorizontalTwoWay);
            busyPopup.Show();

            // With no logged-in user the list is left unchanged and only the prompt is shown.
            if (String.IsNullOrEmpty(App.SessionUser.Email))
            {
                LabelTopMessage.Text = "Login to view";
                return;
            }
            // Recorded so OnAppearing can tell when a different user has logged in.
            _currentUser = App.SessionUser.Email;
            if (NetworkAccess.InternetConnected())
            {
                Http http = new Http();
                _listMissions = await http.FetchUserMissions(App.SessionUser);
                // Set the top message
                LabelTopMessage.Text = String.IsNullOrEmpty(http.Result) ? "Updated at " + DateTime.UtcNow.ToString("HH:mm UTC") : http.Result;
                string jsonMissionData = JsonConvert.SerializeObject(_listMissions);
                // The cache is written only after a fetch, so later offline starts show the last
                // list from the server.
                FileIO.WriteTextToFile("", "missionlist.json", jsonMissionData, true);
            }
            else
            {
                // Offline with no cache file, the list already in memory is kept.
                if (FileIO.FileExists("", "missionlist.json"))
                {
                    string jsonMissionData = FileIO.ReadFileToText("", "missionlist.json");
                    _listMissions = JsonConvert.DeserializeObject<List<MissionExchange>>(jsonMissionData);
                    LabelTopMessage.Text = "No connection, previous list restored";
                }
            }
            SfvMissions.ItemsSource = _listMissions;
            SfvMissions.RefreshView();

            // Mark the currently loaded mission 
            foreach (MissionExchange ml in _listMissions)
            {
                // Both id and issue number must match, so another issue of the same mission stays
                // unmarked; null settings mark nothing.
                ml.IsSelected = (App.SessionSettings != null && App.SessionSettings.MissionId == ml.IdMission && App.SessionSettings.IssueNumber == ml.IssueNumber) ? true : false;
            }

            busyPopup.IsOpen = false;

            // Called after the new ItemsSource is bound so the filter applies to the new data
            // source.
            SetMissionFilter(switchShowAll.IsOn.Value);
        }

        /// <summary>
        /// Makes the tapped mission active. If its folder exists it is activated at once; otherwise
        /// the user is offered a download. The previous id and issue are restored on cancel and
        /// used at the end to move the selection mark.
        /// </summary>
        private async Task LoadMission(MissionExchange selectedMission)
        {
            // Only published or active missions can be used.
            if (selectedMission.MissionStatus != (int)MissionState.Published && selectedMission.MissionStatus != (int)MissionState.Active)
            {
                await DisplayAlert("Locked", "Only published or active mission can be edited.", "OK");
                return;
            }

            // Already loaded
            if (App.SessionSettings.MissionId == selectedMission.IdMission & App.SessionSettings.IssueNumber == selectedMission.IssueNumber)
            {
                return;
            }


            // The prompt appears only while another mission is active. With mission 7 issue 2
            // active, tapping mission 9 issue 1 asks; with id and issue still 0, no prompt.
            if (!((App.SessionSettings.MissionId == selectedMission.IdMission) & App.SessionSettings.IssueNumber == selectedMission.IssueNumber) & App.SessionSettings.MissionId > 0 & App.SessionSettings.IssueNumber > 0)
            {
                bool changeMission = await DisplayAlert("Change", $"Change to FOM #{selectedMission.IdMission}?", "Continue", "Cancel");
                if (!changeMission) return;
            }

            // Kept to undo the change on cancel and to detect at the end whether the active
            // mission changed.
            long previousMissionId = App.SessionSettings.MissionId;
            int previousIssueNumber = App.SessionSettings.IssueNumber;
            App.SessionSettings.MissionId = selectedMission.IdMission;
            App.SessionSettings.IssueNumber = selectedMission.IssueNumber;
            // Case 1: the mission FOM data has been downloaded before
            if (FileIO.FolderExists(App.SessionSettings.MissionFolder))
            {
                Shell.Current.FlyoutIsPresented = true;
                string msg = "FOM #" + selectedMission.IdMission + ", issue " + selectedMission.IssueNumber + " now active.";
                await DisplayAlert("Ready", msg + " Select Field Operations from the menu to continue.", "OK");
            }
            // Case 2: no FOM data found, option to download it
            else
            {
                string strTitle = "FOM #" + selectedMission.IdMission + ", Issue " + selectedMission.IssueNumber.ToString();
                string strMessage = $"Load FOM #{selectedMission.IdMission}, Issue {selectedMission.IssueNumber.ToString()} data from the server?";
                bool load = await DisplayAlert(strTitle, strMessage, "Load", "Cancel");
                if (load)
                {
                    
                    busyPopup = BusyPopup.MakeBusyPopup(true, "Initializing...", true, false, AnimationTypes.Custom);
                    busyPopup.Show();

                    Http http = new Http();
                    MissionDetailExchange mdx = await http.InitialiseMission(App.SessionUser, selectedMission.IdMission);

                    busyPopup.IsOpen = false;

                    // Failed with an error
                    if (mdx == null || mdx.IdMission <= 0)
                    {
                        await DisplayAlert("Download failed", "Failed to initialise. Check the internet connection and try again.", "OK");

                        foreach (MissionExchange ml in _listMissions)
                        {
                            ml.IsSelected = false;
                        }
                        App.SessionSettings = new MissionSettings();
                        return;
                    }

                    DownloadMissionPage dlmPage = new DownloadMissionPage(ref selectedMission, mdx);
                    await Navigation.PushAsync(dlmPage);
                }
                else // The user cancelled
                {
                    App.SessionSettings.MissionId = previousMissionId;
                    App.SessionSettings.IssueNumber = previousIssueNumber;
                }
            }

            // True unless the user cancelled the download. In that case the old id and issue were
            // restored, so the marks stay as they were.
            if (!((App.SessionSettings.MissionId == previousMissionId) & App.SessionSettings.IssueNumber == previousIssueNumber))
            {
                foreach (MissionExchange ml in _listMissions)
                {
                    ml.IsSelected = false;
                }

                selectedMission.IsSelected = true;
            }
        }

        public async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            pullToRefresh.IsRefreshing = true;
            await LoadContent();
            pullToRefresh.IsRefreshing = false;
        }

        private void PullToRefresh_Pulling(object sender, PullingEventArgs e)
        {
            // Pulling is cancelled while nobody is logged in.
            e.Cancel = String.IsNullOrEmpty(App.SessionUser.Email) ? true : false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Logged out: the list is emptied and ItemsSource set to null and back so the view
            // drops the old rows.
            if (String.IsNullOrEmpty(App.SessionUser.Email))
            {
                _listMissions.Clear();
                SfvMissions.ItemsSource = null;
                SfvMissions.ItemsSource = _listMissions;
                SfvMissions.RefreshView();
                LabelTopMessage.Text = "Login to view";
                return;
            }

            // Refresh if the user changed or no missions are listed
            if (_currentUser != "" & App.SessionUser.Email != _currentUser | _listMissions.Count == 0)
            {
                LoadContent();
            }

            // Unselect all
            if (_listMissions != null && App.SessionSettings.MissionId <= 0)
            {
                foreach (MissionExchange ml in _listMissions)
                {
                    ml.IsSelected = false;
                }
            }
        }

        private async void TapGestureRecognizerRemove_Tapped(object sender, EventArgs e)
        {
            string missionFolder = _swipedMissionFolder;
            // Underscores become spaces for the title, e.g. "FOM_42_3" becomes "FOM 42 3".
            string strTitle = missionFolder.Replace("_", " ");
            // Compared with the active mission's folder name so its data is never deleted while in
            // use.
            if (_swipedMissionFolder == App.SessionSettings.MissionFolder)
            {
                await DisplayAlert(strTitle, "The active mission cannot be removed.", "OK");
            }
            else if (FileIO.FolderExists(_swipedMissionFolder))
            {
                string strMessage = @"Mission details saved to the device will be deleted. Activate the mission again to reload the server data.";
                bool remove = await DisplayAlert(strTitle, strMessage, "Reset", "Cancel");
                if (remove)
                {
                    // Contents are cleared before the folder itself is deleted.
                    FileIO.ClearFolder(_swipedMissionFolder, true);
                    FileIO.DeleteFolder(_swipedMissionFolder);
                }
            }
            else
            {
                await DisplayAlert(strTitle, "The mission FOM has not been downloaded or can't be found.", "Cancel");
            }

            // Closes the swipe view whichever branch ran.
            SfvMissions.ResetSwipe();
        }

        private void SfvMissions_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // An index of -1 means the swipe did not start on an item, so the previous values are
            // kept.
            if (e.ItemIndex > -1)
            {
                _sfvMissionIndex = e.ItemIndex;
                MissionExchange me = (MissionExchange)e.ItemData;
                _swipedMissionFolder = "FOM_" + me.IdMission.ToString() + "_" + me.IssueNumber.ToString();
            }
        }

        private void SfvMissions_SwipeReset(object sender, ResetSwipeEventArgs e)
        {
            _sfvMissionIndex = -1;
            _swipedMissionFolder = "";
        }

        private async void SfvMissions_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            await LoadMission((MissionExchange)e.ItemData);
        }

        private void switchShowAll_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
            SfSwitch sw = sender as SfSwitch;
            // IsOn is a nullable bool; Value reads the current state.
            SetMissionFilter(sw.IsOn.Value);
        }

        /// <summary>
        /// A null filter shows every mission; otherwise FilterMissions keeps only active or
        /// published ones. The bottom message appears when nothing is left to display.
        /// </summary>
        private void SetMissionFilter(bool showAll)
        {
            if (SfvMissions.DataSource != null)
            {
                if (showAll)
                {
                    SfvMissions.DataSource.Filter = null;
                }
                else
                {
                    SfvMissions.DataSource.Filter = FilterMissions;
                }
                SfvMissions.DataSource.RefreshFilter();
            }

            if (SfvMissions.DataSource.DisplayItems.Count == 0)
            {
                LabelBottomMessage.IsVisible = true;
                LabelBottomMessage.Text = "No missions available";
            }
            else
            {
                LabelBottomMessage.IsVisible = false;
                LabelBottomMessage.Text = "";
            }
        }

        /// <summary>
        /// Filter predicate: true only for Active or Published status.
        /// </summary>
        private bool FilterMissions(object obj)
        {
            MissionExchange me = obj as MissionExchange;
            if (me.MissionStatus == (int)MissionState.Active | me.MissionStatus == (int)MissionState.Published) return true;
            else return false;
        }
    }
}
