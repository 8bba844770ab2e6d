/*
 * Shows the aircraft maintenance list for the signed-in user and opens the flight entry page for
 * new or tapped flights. Each time the page appears, OnAppearing asks
 * LoadMission.ClearLoadOrContinue about _currentMission; results 0 and 1 reload the aircraft grid
 * through Http, and -1 leaves the page alone. New and tapped flights both go to FlightEntryPage
 * together with _mission. DisplayMessage swaps the content stack for a single centred label, and
 * LoadContent swaps it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Launchpad.LIB.Models;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Launchpad.LIB.Models.Exchange;
using Launchpad.GALVADOR.Code;

namespace Launchpad.GALVADOR.Views
{
    public partial class MaintenancePage : ContentPage
    {
        /// <summary>
        /// Passed to LoadMission.ClearLoadOrContinue on every appearance to choose whether content
        /// is reloaded.
        /// </summary>
        private string _currentMission = null;
        /// <summary>
        /// Supplies the ids, aircraft and take-off and landing points for new flights, and is
        /// handed to FlightEntryPage.
        /// </summary>
        private MissionDetailExchange _mission = null;
        private List<FlightFolioModel> _flightList;
        private List<AircraftMaintModel> aircraftList;

        private bool _isMissionLoaded = false;

        public MaintenancePage()
        {
            InitializeComponent();
        }

        protected async System.Threading.Tasks.Task LoadContent()
        {
            // Reverses DisplayMessage by hiding the message stack and showing the main content
            // again.
            stackMessage.IsVisible = false;
            stackOuter.IsVisible = true;
            this.Title = "Maintenence";


            Http httpAircraftMaint = new Http();
            // The grid's items are replaced by the list returned for App.SessionUser once the
            // await completes.
            dataGridAircraft.ItemsSource = await httpAircraftMaint.GetAircraftList(App.SessionUser);
        }

        private void OnTappedNewFlight (object sender, EventArgs args)
        {
            FlightFolioModel newFlight = InitNewFlight();

            FlightEntryPage flightEntryPage = new FlightEntryPage(_mission, newFlight);
            Navigation.PushAsync(flightEntryPage);
        }

        private FlightFolioModel InitNewFlight()
        {
            DateTime nowUtc = DateTime.UtcNow;
            // Drops seconds and sub-second ticks but keeps the UTC Kind, so 14:37:52.8 becomes
            // 14:37:00.
            DateTime offBlocksTime = new DateTime (nowUtc.Year, nowUtc.Month, nowUtc.Day, nowUtc.Hour, nowUtc.Minute, 0, nowUtc.Kind);

            // OffBlocks and OnBlocks start equal, giving a zero-length flight. The first entry of
            // ListOfAircraft is used, so the mission needs at least one aircraft.
            FlightFolioModel newFlight = new FlightFolioModel
            {
                IdMission = _mission.IdMission,
                FolioStatus = "N",
                IdPilot = _mission.IdPilot,
                IdRegistration = _mission.ListOfAircraft[0].IdAircraft,
                Registration = _mission.ListOfAircraft[0].Registration,
                Depart = _mission.PrimaryTakeOffPoint,
                Arrive = _mission.PrimaryLandingPoint,
                OffBlocks = offBlocksTime,
                OnBlocks = offBlocksTime,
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

            return newFlight;
        }

        private bool FilterDeletedFlights (object obj)
        {
            FlightFolioModel flight = obj as FlightFolioModel;
     
            // Keeps a flight only if its status has no "d" in either case, so "D" is dropped and
            // "N" is kept.
            return !(flight.FolioStatus.ToLower().Contains("d"));
        }

        private void DisplayMessage(string msg)
        {
            this.Title = null;
            stackOuter.IsVisible = false;
            // Clearing first means repeated calls show only the latest message.
            stackMessage.Children.Clear();
            stackMessage.IsVisible = true;

            Label labelMessage = new Label
            {
                Text = msg,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            stackMessage.Children.Add(labelMessage);
        }

        private void lvwFlights_Swiping(object sender, SwipingEventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            _isMissionLoaded = true;
            base.OnAppearing();
            // Results 0 and 1 both reload the content. Result -1 keeps what is already shown.
            switch (LoadMission.ClearLoadOrContinue(_currentMission))
            {
                case 0:
                    LoadContent();
                    break;
                case 1:
                    LoadContent();
                    break;
                case -1:
                    break;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public class AircraftMaintModel : AircraftModel
        {
            /// <summary>
            /// Whole hours followed by zero-padded minutes, so 125 minutes gives 125/60 = 2 and
            /// 125%60 = 5, which is "2:05". The hours are not padded.
            /// </summary>
            public string TotalHours { 
                get {
                    int totalMinutes = this.TotalMinutes;
                    int hours = totalMinutes / 60;
                    int minutes = totalMinutes % 60;
                    return hours.ToString() + ":" + minutes.ToString("00");
                }
            }

            public string NextCheckDueHours
            {
                get
                {
                    // Uses the same hours:minutes format as TotalHours, applied to
                    // NextCheckDueMinutes.
                    int totalMinutes = this.NextCheckDueMinutes;
                    int hours = totalMinutes / 60;
                    int minutes = totalMinutes % 60;
                    return hours.ToString() + ":" + minutes.ToString("00");
                }
            }
        }

        private void lvwFlights_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The tapped item opens on the same entry page that new flights use, with the current
            // _mission.
            FlightFolioModel flight = e.ItemData as FlightFolioModel;

            FlightEntryPage flightEntryPage = new FlightEntryPage(_mission, flight);

            Navigation.PushAsync(flightEntryPage);
        }
    }
}
