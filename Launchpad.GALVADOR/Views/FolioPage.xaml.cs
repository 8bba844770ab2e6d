using Launchpad.GALVADOR.Code;
using Launchpad.GALVADOR.ViewModels;
using Launchpad.LIB.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Launchpad.LIB.Models.Exchange;
using System.Net.Http;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolioPage : ContentPage
    {
        #region Private variables
        private string _currentMission;
        private MissionDetailExchange _mission;
        private List<FlightFolioModel> _flightList;
        private bool _isMissionLoaded;
        /// <summary>
        /// Static, so a running sync blocks a second one from any FolioPage instance, not only this
        /// one.
        /// </summary>
        static bool busySyncing = false;
        #endregion

        public FolioPage()
        {
            InitializeComponent();

            // New flights ('N') join the list only here, after the entry page saves, so backing
            // out of a new flight discards it. Marking them 'O' sends any later edit of the same
            // flight down the update branch.
            MessagingCenter.Subscribe<FlightEntryPage, FlightFolioModel>(this, "FlightEdited", (sender, flight) =>
            {
                // If it's a new flight...
                if (flight.FolioStatus == "N")
                {
                    // Change it to an active flight
                    flight.FolioStatus = "O";

                    // Add to the flight list
                    _flightList.Add(flight);

                    // Rebind the list to show new flight
                    _ = BindFlightsListViewAsync();
                }
                // Otherwise its an update on an exsting record...
                else
                {
                    // Update the matched flight 
                    int index = _flightList.IndexOf(flight);
                    // The entry page edits the instance handed to it from this list, so this
                    // writes it back at the position IndexOf finds for it.
                    _flightList[index] = flight;

                    // Sort the list
                    lvwFlights.DataSource.SortDescriptors.Clear();
                    // Re-sorted because the edit may have moved OffBlocks.
                    lvwFlights.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor { PropertyName = "OffBlocks", Direction = Syncfusion.DataSource.ListSortDirection.Ascending });

                    // Rebind the list
                    lvwFlights.RefreshView();
                }

                // Save the flights for this mission
                SaveFlights();
            });

            // A sync done from ClosePage replaces the whole local list with the list it sends.
            MessagingCenter.Subscribe<ClosePage, List<FlightFolioModel>>(this, "FlightsSynced", (sender, flightList) =>
            {
                labelSyncResults.Text = "Last sync " + DateTime.UtcNow.ToString("HH:mm UTC");

                // Update the list
                _flightList = flightList;

                // Rebind the list
                _ = BindFlightsListViewAsync();
            });
        }

        #region Page events
        /// <summary>
        /// Expects mission.json to hold the pilot in ListOfCrew and at least one aircraft.
        /// Otherwise an exception reaches OnAppearing, which shows its message in place of the
        /// page.
        /// </summary>
        protected async Task LoadContent()
        {
            // Just in case we had an error message on this page before
            stackMessage.IsVisible = false;
            stackOuter.IsVisible = true;

            // Set the page title
            Title = $"FOM {App.SessionSettings.MissionId} - Issue {App.SessionSettings.IssueNumber}";

            // Specify the mission this page is currently showing - so we can detect when its appropriate to reload
            _currentMission = App.SessionSettings.MissionReference;

            // Set the defaults
            labelSyncResults.TextColor = ((Color)Application.Current.Resources["SecondaryTextColor"]);
            labelSyncResults.Text = "No syncs this session";

            // Read in the whole mission 
            var json = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, "mission.json");
            _mission = JsonConvert.DeserializeObject<MissionDetailExchange>(json);

            // Only if there are flight records do we extract the flight list...
            _flightList = _mission.ListOfFlights ?? new List<FlightFolioModel>();

            // Bind the top info...
            var crewPIC = _mission.ListOfCrew.Find(c => c.IdPersonnel == _mission.IdPilot);
            labelCrewPIC.Text = $"{crewPIC.LastName}, {crewPIC.FirstName}";
            labelMissionDate.Text = _mission.MissionStart.Date.ToString("yyyy-MM-dd");
            labelFolioNumber.Text = _mission.IdMission.ToString();
            // Only the first aircraft is shown, and the same entry is used for new flights and for
            // the hours check.
            labelRpasRegistration.Text = _mission.ListOfAircraft[0].Registration;
            labelNextInspectionType.Text = _mission.ListOfAircraft[0].NextCheckDescription;
            labelNextInspectionDueHrs.Text = Launchpad.LIB.Helpers.Formatting.MinutesToDuration(_mission.ListOfAircraft[0].NextCheckDueMinutes);
            // Hours remaining need the server's flight meter, so only a sync fills them in.
            labelHrsRemaining.Text = "sync required";
            labelNextInspectionDueDate.Text = _mission.ListOfAircraft[0].NextCheckDueDate.ToString("yyyy-MM-dd");
            // Overdue only when the due date is before today; a check due today still shows in the
            // primary colour.
            if (_mission.ListOfAircraft[0].NextCheckDueDate.Date < DateTime.Now.Date)
                labelNextInspectionDueDate.TextColor = (Color)Application.Current.Resources["DangerTextColor"];
            else
                labelNextInspectionDueDate.TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];

            // Bind a list view to the flights collection
            await BindFlightsListViewAsync();

            // Enable the top menu items
            toolBarSync.IsEnabled = true;
        }

        private void OnTappedNewFlight(object sender, EventArgs args)
        {
            var flight = InitNewFlight();

            FlightEntryPage page = new FlightEntryPage(_mission, flight);
            Navigation.PushAsync(page);
        }

        FlightFolioModel InitNewFlight()
        {
            var nowUtc = DateTime.UtcNow;
            // Take-off and landing start equal and truncated to the whole minute, since the
            // pickers hold no seconds: 14:07:39.5 becomes 14:07:00.
            var cleanedDate = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, nowUtc.Hour, nowUtc.Minute, 0, nowUtc.Kind);
            
            // Status 'N' sends the saved flight down the add branch of the FlightEdited handler.
            return new FlightFolioModel()
            {
                IdMission = _mission.IdMission,
                FolioStatus = "N",                                                          // All new records will start off as 'NEW'
                IdPilot = _mission.IdPilot,
                IdRegistration = _mission.ListOfAircraft[0].IdAircraft,
                Registration = _mission.ListOfAircraft[0].Registration,
                Depart = _mission.PrimaryTakeOffPoint,
                Arrive = _mission.PrimaryLandingPoint,
                OffBlocks = cleanedDate,
                OnBlocks = cleanedDate,
                FlightNature = _mission.JobType,
                Remarks = "",
                SignedBy = "",
                Defects = "",
                Rectified = "",
                FuelUsed = 0,
                OilUsed = 0,
                IdBattery = 0,
                BatteryStart = 100,
                BatteryEnd = 0,
                BatteryCycle = true,
                TrackData = ""
            };
        }

        private void lvwFlights_ItemDoubleTapped(object sender, Syncfusion.ListView.XForms.ItemDoubleTappedEventArgs e)
        {
            // Get the record tapped from the bound collection
            var flight = (FlightFolioModel)lvwFlights.SelectedItem;

            // Launch the Flight entry page with the flight record
            FlightEntryPage page = new FlightEntryPage(_mission, flight);
            Navigation.PushAsync(page);
        }
        #endregion

        #region Flight swipes

        private void lvwFlights_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
        }

        private void lvwFlights_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            
            if (e.SwipeOffset >= lvwFlights.SwipeThreshold)
            {
                bool response = false;
                var flightIndex = e.ItemIndex;
                var deletedFlight = (FlightFolioModel)e.ItemData;

                // The confirm dialog runs on the main thread, and this handler returns before the
                // answer. The swipe is reset whether or not the flight is deleted.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    response = await DisplayAlert("Delete", "Confirm the flight must be deleted?", "Delete", "Cancel");

                    // Flights with an id above 0 stay in the list marked 'D', so the next sync
                    // still sends them while FilterDeletedFlights hides them. Flights held only
                    // locally are removed outright.
                    if (response == true)
                    {
                        // If the flight was in the database...
                        if (deletedFlight.IdFlightFolio > 0)
                        {
                            // Set the record status to deleted
                            deletedFlight.FolioStatus = "D";
                        }
                        else
                        {
                            // Delete from the local list
                            _flightList.Remove(deletedFlight);
                        }

                        // Refresh the displayed collection
                        BindFlightsListView();

                        // Save the flights for this mission
                        SaveFlights();

                    }
                    // Reset the swipe offset so we can continue swiping in the list 
                    lvwFlights.ResetSwipe(false);

                });
            }
        }

        /// <summary>
        /// Writes the whole mission, with the current flight list, back to mission.json, the same
        /// file LoadContent reads the flights from.
        /// </summary>
        private void SaveFlights()
        {
            _mission.ListOfFlights = _flightList;

            FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, "mission.json", JsonConvert.SerializeObject(_mission), true);
        }

        private async void ToolbarItem_SyncClicked(object sender, EventArgs e)
        {
            if (busySyncing) return;

            busySyncing = true;
            toolBarSync.IsEnabled = false;

            labelSyncResults.TextColor = ((Color)Application.Current.Resources["SecondaryTextColor"]);
            labelSyncResults.Text = "Syncing with server...";

            var http = new Http();

            try
            {
                // Sync the flights with the server
                var updatedList = await http.SyncFlightFolios(App.SessionUser, _flightList);

                // A sync counts only when Http reports no message and a list comes back; otherwise
                // the local list is kept.
                if (http.Result == "" && updatedList != null)
                {
                    // Update the current list ready for rebinding
                    _flightList = updatedList;

                    labelSyncResults.Text = "Last sync " + DateTime.UtcNow.ToString("HH:mm UTC");

                    // Update the list view..
                    BindFlightsListView();

                    // Save the flights for this mission
                    SaveFlights();
                }
                else
                {
                    // The alert appears only when there is no server message. A message goes into
                    // the label instead.
                    if(string.IsNullOrEmpty(http.Result)) DisplayAlert("Sync failed", "The the mission may be locked or the service unavailable.", "OK");

                    labelSyncResults.TextColor = ((Color)Application.Current.Resources["WarningTextColor"]);
                    labelSyncResults.Text = string.IsNullOrEmpty(http.Result) ? "Unable to sync" : http.Result;
                }

                // Then get the flight meter data and update the 'hours remaining'
                var totalMinutes = await http.GetFlightMinutes(App.SessionUser, _mission.ListOfAircraft[0].Registration);

                // The meter is read whether or not the flight sync succeeded.
                if(http.Result == "")
                {
                    // Minutes left before the next check: due at 3000 with 2950 flown leaves 50.
                    // Zero or less shows in the danger colour.
                    var remaining = _mission.ListOfAircraft[0].NextCheckDueMinutes - totalMinutes;

                    if(remaining <= 0)
                        labelHrsRemaining.TextColor = (Color)Application.Current.Resources["DangerTextColor"];
                    else
                        labelHrsRemaining.TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];
                    labelHrsRemaining.Text = Launchpad.LIB.Helpers.Formatting.MinutesToDuration(remaining);

                }
                else
                {
                    labelHrsRemaining.TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];
                    labelHrsRemaining.Text = "--.-";
                }

            }
            catch (Exception ex)
            {
                labelSyncResults.TextColor = ((Color)Application.Current.Resources["DangerTextColor"]);
                labelSyncResults.Text = ex.Message;
            }

            // Reached after success and after any caught exception, so the button is re-enabled
            // and the flag cleared on both paths.
            toolBarSync.IsEnabled = true;
            busySyncing = false;
        }

        /// <summary>
        /// The fading version is used on load and from the message handlers. The sync and delete
        /// paths use BindFlightsListView, which does the same without the 250 ms fades.
        /// </summary>
        async Task BindFlightsListViewAsync()
        {
            await lvwFlights.FadeTo(0, 250);
            lvwFlights.BindingContext = new FlightsViewModel(_flightList);

            // Each bind makes a new view model, so the filter and sort are set again every time.
            lvwFlights.DataSource.Filter = FilterDeletedFlights;
            lvwFlights.DataSource.RefreshFilter();

            lvwFlights.DataSource.SortDescriptors.Clear();
            lvwFlights.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor { PropertyName = "OffBlocks", Direction = Syncfusion.DataSource.ListSortDirection.Ascending });

            lvwFlights.RefreshView();
            await lvwFlights.FadeTo(1, 250);
        }

        void BindFlightsListView()
        {
            lvwFlights.BindingContext = new FlightsViewModel(_flightList);

            lvwFlights.DataSource.Filter = FilterDeletedFlights;
            lvwFlights.DataSource.RefreshFilter();

            lvwFlights.DataSource.SortDescriptors.Clear();
            lvwFlights.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor { PropertyName = "OffBlocks", Direction = Syncfusion.DataSource.ListSortDirection.Ascending });

            lvwFlights.RefreshView();
        }

        /// <summary>
        /// Hides any flight whose status contains 'd' in either case, such as 'D' for deleted.
        /// </summary>
        bool FilterDeletedFlights(object obj)
        {
            var flight = obj as FlightFolioModel;

            return !flight.FolioStatus.ToLower().Contains("d");
        }

        #endregion

        #region Dynamically made pages

        // DisplayMessage() - Create a simple centered message and display it instead of the normal contents
        private void DisplayMessage(string msg)
        {
            Title = null;
            // Sync is disabled too, so none can run without a loaded mission.
            toolBarSync.IsEnabled = false;
            stackOuter.IsVisible = false;
            stackMessage.Children.Clear();
            stackMessage.IsVisible = true;
            Label lblMessageText = new Label() { Text = msg, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            stackMessage.Children.Add(lblMessageText);
        }

        #endregion

        private void lvwFlights_Swiping(object sender, Syncfusion.ListView.XForms.SwipingEventArgs e)
        {
        }

        #region Event handers called by page life-cycle

        protected override async void OnAppearing()              // Run when the page is first loaded into the display - OR - displayed after having been placed behind another page
        {
            // Set first and cleared only on the failure paths. An outcome other than 0 or 1 leaves
            // the page as it is and counts as loaded.
            _isMissionLoaded = true;

            base.OnAppearing();

            var loadOutcome = LoadMission.ClearLoadOrContinue(_currentMission);

            if (loadOutcome == 0)
            {
                // We've got nothing to show, we shouldn't even have opened this page
                _currentMission = "";
                DisplayMessage("No selected mission to display");
                _isMissionLoaded = false;
            }
            else if (loadOutcome == 1)
            {
                try
                {
                    await LoadContent();
                }
                catch (Exception ex)
                {
                    // The mission file is missing or does not hold this mission's crew and aircraft
                    _currentMission = "";
                    DisplayMessage(ex.Message);
                    _isMissionLoaded = false;
                }
            }
        }

        /// <summary>
        /// Also fires when the entry page is pushed, so the list is written to mission.json before
        /// a flight is edited.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Save the flights only when a mission is loaded
            if (_isMissionLoaded)
            {
                SaveFlights();
            }
        }
        #endregion

        private void lvwFlights_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Get the record tapped from the bound collection
            var flight = (FlightFolioModel)e.ItemData;

            // Launch the Flight entry page with the flight record
            FlightEntryPage page = new FlightEntryPage(_mission, flight);
            Navigation.PushAsync(page);
        }
    }
}
