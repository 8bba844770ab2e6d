using Launchpad.GALVADOR.Code;
using Launchpad.GALVADOR.Popups;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Checklists;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosePage : ContentPage
    {
        /// <summary>
        /// Same role as in the checklist manager: passed to ClearLoadOrContinue on each appearance.
        /// </summary>
        private string _currentMission;

        public ClosePage()
        {
            InitializeComponent();
        }

        /// <summary>
        ///  Load page contents
        /// </summary>
        private void LoadContent()
        {
            Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
            _currentMission = App.SessionSettings.MissionReference;
            stackMessage.IsVisible = false;
            stackOuter.IsVisible = true;
            // Addressee selection starts empty on each load.
            chipsAdressees.SelectedItems = null;
        }

        private SfPopupLayout busyPopup;

        /// <summary>
        /// Publish the form and perform the validation required
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butPublish_Clicked(object sender, EventArgs e)
        {
            if (!Code.NetworkAccess.InternetConnected())
            {
                DisplayAlert("Internet connection", "An internet connection is required to close the mission.", "OK");
                return;
            }

            // Runs on the main thread because it awaits dialogs and updates controls.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // If the checklist is not complete, short circuit before continuing.

                string checklisttext = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, App.SessionUser.OperatorCode + "_checklist.json");
                // Reads the file saved by the checklist manager, where Group.Completed == MinValue
                // marks an incomplete group.
                Collection checklist = JsonConvert.DeserializeObject<Collection>(checklisttext);
                foreach (Group group in checklist.Groups)
                {
                    if (group.Completed == DateTime.MinValue)
                    {
                        if (!await DisplayAlert("Checklist incomplete", "Select Continue to ignore or Cancel to complete the checklist.", "Continue", "Cancel"))
                        {
                            return;
                        }
                        else
                        {
                            await FileIO.LogEvent("Checklist incomplete warning ignored, continued with closing mission.");
                        }
                        // One prompt covers all incomplete groups.
                        break;
                    }
                }

                // Okay first alert them to the implications...
                if (await DisplayAlert("Confirm", "Closing the mission will lock it from further changes and return you to the mission page.", "Continue", "Cancel"))
                {
                    // And upload the final flight folios because this all happens on the close page.
                    string missionfile = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, "mission.json");
                    MissionDetailExchange mission = JsonConvert.DeserializeObject<MissionDetailExchange>(missionfile);
                    Http http = new Http();

                    busyPopup = BusyPopup.MakeBusyPopup(true, "Performing final actions...");
                    busyPopup.Show();
                    // Incase there are user edits to finalise since last check/sync
                    // For this sync, we just need to be informed of response status.
                    var syncedFlights = await http.SyncFlightFolios(App.SessionUser, mission.ListOfFlights);
                    // An empty Result is taken as success. Otherwise the local flights stay as
                    // they were and closing still goes on.
                    if (http.Result == "")
                    {
                        mission.ListOfFlights = syncedFlights;

                        FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, "mission.json", JsonConvert.SerializeObject(mission), true);
                        MessagingCenter.Send<ClosePage, List<LIB.Models.FlightFolioModel>>(this, "FlightsSynced", mission.ListOfFlights);
                    }

                    // Then upload inputs one more time (checklist), because it might be incomplete due to all the legacy validation
                    await http.UploadString(App.SessionUser, "CHKL", mission.IdMission, checklisttext);
                    var weatherList = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, "listWxVm.json");
                    await http.UploadString(App.SessionUser, "ACTW", mission.IdMission, weatherList);
                    busyPopup.IsOpen = false;

                    // Disable publish button by this point, should not make it into a double-up
                    butPublish.IsEnabled = false;

                    // Then this is a bit more complex -- we await it so the page stays responsive while the server checks
                    string report = editorReport.Text ?? "";
                    var chipsSelected = new Dictionary<string, string>();
                    if (chipsAdressees.SelectedItems != null)
                    {
                        foreach (SfChip chip in chipsAdressees.SelectedItems)
                        {
                            // Two chips with the same text would make Add throw.
                            chipsSelected.Add(chip.Text, "true");
                        }
                    }

                    List<string> check = await http.CheckAndClose(App.SessionUser, report, chipsSelected);

                    // e.g. ["OK"] closes. ["Missing fuel"] lists issues. ["OK", "x"], an empty
                    // list or null reach the last branch.
                    if (check != null && check.Count == 1 && check[0] == "OK")
                    {
                        // And close the local file
                        mission.MissionStatus = MissionModel.MissionState.Closed;
                        string newMission = JsonConvert.SerializeObject(mission);
                        FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, "mission.json", newMission, true);
                        // Other pages are told which mission closed.
                        MessagingCenter.Send<ClosePage, long>(this, "MissionClosed", mission.IdMission);
                        // Then now we can just use the existing methods to roll back to the missions page
                        DisplayAlert("Closed", "The mission has been closed.", "OK");
                        await Shell.Current.GoToAsync("///MissionsPage");
                    }
                    else if (check != null && check.Count > 0 && check[0] != "OK")
                    {
                        // The server reported data issues that must be resolved before continuing
                        string message = "Correct the following before closing:";
                        foreach (var item in check)
                        {
                            message += Environment.NewLine + "  - " + item;
                        }
                        DisplayAlert("Required", message, "OK");
                    }
                    else
                    {
                        DisplayAlert("Mission", "Unkown problem closing the report. Try again and contact support if this persists.", "OK");
                    }
                    // Re-enabled after every outcome, including a successful close.
                    butPublish.IsEnabled = true;
                    busyPopup.IsOpen = false;
                }
            });
        }

        /// <summary>
        /// Check the currency of the content on appear, display if necessary
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // 0 shows the message, 1 reloads, and any other value leaves the page as it is.
            int result = LoadMission.ClearLoadOrContinue(_currentMission);
            if (result == 0)
            {
                _currentMission = "";
                DisplayMessage("No selected mission to display");
            }
            else if (result == 1)
            {
                LoadContent();
            }

            // And how about the report?
            if (App.SessionSettings.MissionFolder != null)
            {
                // Reloaded on every appearance, replacing the editor text. OnDisappearing writes
                // it back, so edits survive leaving the page.
                string txtrep = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, "report.txt");
                editorReport.Text = txtrep;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (App.SessionSettings.MissionFolder != null)
            {
                // Null editor text is saved as empty.
                string txtrep = editorReport.Text ?? "";
                FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, "report.txt", txtrep, true);
            }
        }

        /// <summary>
        /// Displays just a message label - used to double up and connection is offline or mission is in prep
        /// </summary>
        /// <param name="msg"></param>
        private void DisplayMessage(string msg)
        {
            Title = null;
            stackOuter.IsVisible = false;
            stackMessage.Children.Clear();
            stackMessage.IsVisible = true;
            Label label = new Label() { Text = msg, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            stackMessage.Children.Add(label);
        }

        public class EmailAddress
        {
            public string Department { get; set; }
            public string Email { get; set; }
        }
    }
}
