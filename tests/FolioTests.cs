/*
 * Tests the flight folio page of mission 101: its header labels and flight list, and adding and
 * editing flights from the entry page. It also covers landings that pass midnight, the Rectified
 * field following Defects, and deleting flights. The sync cases check that local flights are
 * merged with the server and that hours remaining and their colours are computed. The helpers open
 * the folio on a fresh session, optionally changing server data before the download, then drive
 * the entry page and compare what the list shows with what mission.json stores. The two can be in
 * different orders, since the list is sorted by take-off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launchpad.GALVADOR.Views;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.Tests
{
    public class FolioTests
    {
        /// <summary>
        /// The mission's first day. AddFlight and the expected off-block and on-block values are
        /// built from it.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 12, 9);

        /// <summary>Mission 101 downloaded and Field Operations → Folio on screen.</summary>
        static AppSession Folio(Action<AppSession> before = null)
        {
            // The hook runs before Download, so server changes it makes are part of the downloaded
            // mission. The caller owns the session and disposes it.
            var s = new AppSession();
            before?.Invoke(s);
            s.Download();
            Shell.Current.GoToTitle("Folio");
            s.Run();
            return s;
        }

        static SfListView List(AppSession s) => s.Get<SfListView>("lvwFlights");
        /// <summary>
        /// DisplayItems is the list as shown, sorted by take-off. Saved gives the order stored on
        /// disk, where a new flight is appended.
        /// </summary>
        static List<FlightFolioModel> Shown(AppSession s) => List(s).DataSource.DisplayItems.Cast<FlightFolioModel>().ToList();
        static List<FlightFolioModel> Saved(AppSession s) => JsonConvert.DeserializeObject<MissionDetailExchange>(
            File.ReadAllText(Path.Combine(s.Documents, "FOM_101_2", "mission.json"))).ListOfFlights;
        static Label LabelOf(AppSession s, string name) => s.Get<Label>(name);
        static Color Resource(string key) => (Color)Application.Current.Resources[key];

        static void Save(AppSession s)
        {
            // Single throws unless the page has exactly one Save button.
            AppSession.Views(s.Page).OfType<Button>().Single(b => b.Text == "Save").SendClicked();
            s.Run();
        }

        static void TapNewFlight(AppSession s)
        {
            // New flights are opened by tapping the + image, found by its source name.
            var image = AppSession.Views(s.Page).OfType<Image>().Single(i => i.Source.ToString() == "baseline_add_white_24");
            image.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(image);
            s.Run();
            Assert.IsType<FlightEntryPage>(s.Page);
        }

        /// <summary>Taps the + image, sets the date (the mission's first day), the times and the second battery, and saves.</summary>
        static void AddFlight(AppSession s, string off, string on)
        {
            TapNewFlight(s);
            s.Get<DatePicker>("datepickerOff").Date = Day;
            s.Get<TimePicker>("timepickerOff").Time = TimeSpan.Parse(off);
            s.Get<TimePicker>("timepickerOn").Time = TimeSpan.Parse(on);
            // Index 1 selects the second battery, TB60-002.
            s.Get<Picker>("pickerBattery").SelectedIndex = 1;
            Save(s);
        }

        static void Sync(AppSession s)
        {
            var sync = s.Get<ToolbarItem>("toolBarSync");
            sync.Activate();
            // The in-progress text must be there right after Activate, before the server replies.
            // The wait then lasts until sync is enabled again.
            Assert.Equal("Syncing with server...", LabelOf(s, "labelSyncResults").Text); // shown while the server answers
            Assert.True(s.Until(() => sync.IsEnabled));
        }

        [Fact]
        public void FolioShowsTheFlightInformationAndTheMissionsFlights()
        {
            using (var s = Folio())
            {
                Assert.Equal("FOM 101 - Issue 2", s.Page.Title);
                var top = new[] { "labelFolioNumber", "labelMissionDate", "labelRpasRegistration", "labelCrewPIC", "labelNextInspectionType",
                    "labelNextInspectionDueDate", "labelNextInspectionDueHrs", "labelHrsRemaining", "labelSyncResults" }.Select(n => LabelOf(s, n).Text);
                // Before any sync, the hours remaining read "sync required" and the sync label
                // says none happened.
                Assert.Equal(new[] { "101", "2026-12-09", "ZT-UAV", "Mokoena, Thandi", "100 hr inspection", "2027-01-31", "100:00", "sync required",
                    "No syncs this session" }, top);
                Assert.Equal(new long[] { 501, 502 }, Shown(s).Select(f => f.IdFlightFolio));
                // The list fades in after loading, and full opacity shows the fade finished.
                Assert.Equal(1, List(s).Opacity); // faded back in
                var texts = s.Texts(List(s));
                // The first twelve texts are flight 501's take-off row and landing row:
                // registration, purpose, site, time and battery percentage.
                Assert.Equal(new[] { "ZT-UAV", "Inspection", "Take-off", "Site A", "07:10", "100%", "#501", "TB60-001", "Land", "Site A", "07:52", "31%" },
                    texts.Take(12));
            }
        }

        [Fact]
        public void MissionFileWithoutItsPilotSaysWhy()
        {
            using (var s = new AppSession())
            {
                s.Download();
                string path = Path.Combine(s.Documents, "FOM_101_2", "mission.json");
                var mission = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
                // A pilot id that doesn't match makes the page show its message area with no title
                // and sync disabled.
                mission["IdPilot"] = 999;
                File.WriteAllText(path, mission.ToString());
                Shell.Current.GoToTitle("Folio");
                Assert.True(s.Until(() => s.Get<StackLayout>("stackMessage").IsVisible));
                Assert.Null(s.Page.Title);
                Assert.False(s.Get<ToolbarItem>("toolBarSync").IsEnabled);
            }
        }

        [Theory]
        [InlineData(-1, "DangerTextColor")]
        [InlineData(0, "PrimaryTextColor")]
        public void NextInspectionDueDateIsRedOnceItHasPassed(int days, string color)
        {
            // The due date is set relative to today before download. Yesterday counts as passed
            // and shows red, while today still uses the normal colour.
            using (var s = Folio(x => x.Server.Data.Aircraft.Single(a => a.IdAircraft == 1).NextCheckDueDate = DateTime.Now.Date.AddDays(days)))
            {
                Assert.Equal(DateTime.Now.Date.AddDays(days).ToString("yyyy-MM-dd"), LabelOf(s, "labelNextInspectionDueDate").Text);
                Assert.Equal(Resource(color), LabelOf(s, "labelNextInspectionDueDate").TextColor);
            }
        }

        [Fact]
        public void NewFlightIsAddedAndSavedAndAnEditUpdatesItInPlace()
        {
            using (var s = Folio())
            {
                TapNewFlight(s);
                // A new flight starts with equal off and on times, no battery chosen, start at
                // 100, end at 0, the cycle box checked and Rectified disabled.
                Assert.Equal(s.Get<TimePicker>("timepickerOff").Time, s.Get<TimePicker>("timepickerOn").Time);
                Assert.Null(s.Get<Picker>("pickerBattery").SelectedItem);
                Assert.Equal(new[] { "TB60-001", "TB60-002" }, s.Get<Picker>("pickerBattery").Items);
                Assert.Equal(new object[] { "100", "0", true, false }, new object[] { s.Get<Picker>("pickerStartBat").SelectedItem,
                    s.Get<Picker>("pickerEndBat").SelectedItem, s.Get<Syncfusion.XForms.Buttons.SfCheckBox>("cbxBatteryCycle").IsChecked,
                    s.Get<Editor>("editorRectified").IsEnabled });
                s.Get<DatePicker>("datepickerOff").Date = Day;
                s.Get<TimePicker>("timepickerOff").Time = new TimeSpan(6, 0, 0);
                s.Get<TimePicker>("timepickerOn").Time = new TimeSpan(6, 40, 0);
                s.Get<Picker>("pickerBattery").SelectedIndex = 1;
                s.Get<Picker>("pickerEndBat").SelectedItem = "45";
                s.Get<Syncfusion.XForms.Buttons.SfCheckBox>("cbxBatteryCycle").IsChecked = false;
                Save(s);

                Assert.IsType<FolioPage>(s.Page);
                var added = Shown(s)[0];
                // An unsynced flight has id 0 and status "O". The second battery has IdBattery 2,
                // and on blocks is 400 minutes into the day, which is 06:40.
                Assert.Equal(new object[] { 0L, "O", "TB60-002", 2, 100.0, 45.0, false, Day.AddHours(6), Day.AddMinutes(400) }, new object[] { added.IdFlightFolio,
                    added.FolioStatus, added.BattAssetNumber, added.IdBattery, added.BatteryStart, added.BatteryEnd, added.BatteryCycle, added.OffBlocks, added.OnBlocks });
                Assert.Contains("#0", s.Texts(List(s)));
                // On disk the new flight is appended after 501 and 502, while the list shows it
                // first because it took off at 06:00.
                Assert.Equal(new long[] { 501, 502, 0 }, Saved(s).Select(f => f.IdFlightFolio));

                // Shown index 2 is flight 502. Editing it keeps the list order and count and
                // changes only its stored end battery.
                List(s).TapItem(2);
                s.Run();
                s.Get<Picker>("pickerEndBat").SelectedItem = "20";
                Save(s);
                Assert.Equal(new long[] { 0, 501, 502 }, Shown(s).Select(f => f.IdFlightFolio));
                Assert.Equal(20.0, Saved(s).Single(f => f.IdFlightFolio == 502).BatteryEnd);
            }
        }

        [Fact]
        public void LandingBeforeTakeOffLandsOnTheNextDayAndTheListFollowsTakeOff()
        {
            using (var s = Folio())
            {
                List(s).TapItem(0);
                s.Run();
                s.Get<TimePicker>("timepickerOff").Time = new TimeSpan(10, 0, 0);
                // A landing time earlier than take-off is put on the next day: 09:50 becomes Day +
                // 1 day + 590 minutes. The new 10:00 take-off moves 501 after 502 in the list.
                s.Get<TimePicker>("timepickerOn").Time = new TimeSpan(9, 50, 0);
                Save(s);
                Assert.Equal(new long[] { 502, 501 }, Shown(s).Select(f => f.IdFlightFolio));
                var saved = Saved(s).Single(f => f.IdFlightFolio == 501);
                Assert.Equal(new[] { Day.AddHours(10), Day.AddDays(1).AddMinutes(590) }, new[] { saved.OffBlocks, saved.OnBlocks });
            }
        }

        [Fact]
        public void RectifiedIsEnabledOnlyWhileDefectsHasText()
        {
            using (var s = Folio())
            {
                List(s).TapItem(0);
                s.Run();
                var rectified = s.Get<Editor>("editorRectified");
                Assert.False(rectified.IsEnabled);
                s.Get<Editor>("editorDefects").Text = "Prop chipped";
                Assert.True(rectified.IsEnabled);
                s.Get<Editor>("editorDefects").Text = "";
                Assert.False(rectified.IsEnabled);
                // Toggling Defects must not produce a log.txt in the documents folder.
                Assert.False(File.Exists(Path.Combine(s.Documents, "log.txt")));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteMarksAFlightTheServerKnowsAndRemovesANewOne(bool newFlight)
        {
            using (var s = Folio())
            {
                if (newFlight)
                    AddFlight(s, "06:00", "06:30");
                // A 100 swipe brings up no prompt, while 200 asks for confirmation. Cancel keeps
                // every flight.
                List(s).SwipeItem(0, 100);
                s.Run();
                Assert.Empty(Xamarin.Forms.Alert.Open);
                List(s).SwipeItem(0, 200);
                s.Answer("Confirm the flight must be deleted?", "Cancel");
                Assert.Equal(newFlight ? 3 : 2, Shown(s).Count);
                List(s).SwipeItem(0, 200);
                s.Answer("Confirm the flight must be deleted?", "Delete");

                // Deleting the new flight removes it outright. Deleting flight 501, which the
                // server knows, hides it but keeps it on disk with status "D" for the next sync.
                Assert.Equal(new long[] { 501, 502 }.Skip(newFlight ? 0 : 1), Shown(s).Select(f => f.IdFlightFolio));
                Assert.Equal(newFlight ? "O O" : "D O", string.Join(" ", Saved(s).Select(f => f.FolioStatus)));
            }
        }

        [Fact]
        public void SyncMergesTheFlightsWithTheServerAndShowsTheHoursRemaining()
        {
            using (var s = Folio())
            {
                AddFlight(s, "06:00", "06:30");
                // Shown index 1 is flight 501, so the sync has to carry both a deletion and a new
                // flight.
                List(s).SwipeItem(1, 200);
                s.Answer("Confirm the flight must be deleted?", "Delete");
                Sync(s);

                Assert.Matches(@"^Last sync \d\d:\d\d UTC$", LabelOf(s, "labelSyncResults").Text);
                // The server gives the new flight id 503 and drops 501. The list, the server and
                // mission.json then agree on 503 then 502.
                Assert.Equal(new long[] { 503, 502 }, Shown(s).Select(f => f.IdFlightFolio));
                Assert.Contains("#503", s.Texts(List(s)));
                Assert.Equal(new long[] { 503, 502 }, s.Server.Data.Flights.Where(f => f.IdMission == 101).OrderBy(f => f.OffBlocks).Select(f => f.IdFlightFolio));
                Assert.Equal(new long[] { 503, 502 }, Saved(s).Select(f => f.IdFlightFolio));
                // due 6000 less the aircraft's 5400 entry minutes and 45 + 50 + 38 + 30 minutes flown
                Assert.Equal("7:17", LabelOf(s, "labelHrsRemaining").Text);
                Assert.Equal(Resource("PrimaryTextColor"), LabelOf(s, "labelHrsRemaining").TextColor);
            }
        }

        [Theory]
        [InlineData(5824, "0:01", "PrimaryTextColor")]
        [InlineData(5825, "0:00", "DangerTextColor")]
        public void HoursRemainingAreRedWhenNoneRemain(int entryMinutes, string remaining, string color)
        {
            using (var s = Folio())
            {
                s.Server.Data.Aircraft.Single(a => a.IdAircraft == 1).EntryMinutes = entryMinutes;
                Sync(s);
                Assert.Equal(remaining, LabelOf(s, "labelHrsRemaining").Text);
                Assert.Equal(Resource(color), LabelOf(s, "labelHrsRemaining").TextColor);
            }
        }

        [Theory]
        [InlineData(true, "403 (Forbidden)", "7:05")]
        [InlineData(false, "Connection refused", "--.-")]
        public void FailedSyncShowsTheErrorAndKeepsTheFlights(bool serverUp, string error, string remaining)
        {
            using (var s = Folio())
            {
                AddFlight(s, "06:00", "06:30");
                if (serverUp)
                    s.Server.Data.Missions.Single(m => m.IdMission == 101).MissionStatus = MissionState.Closed;
                else
                    Preferences.Set("ApiBaseAddress", "http://127.0.0.1:1/");
                Sync(s);

                // A failed sync shows its error in the sync label with the warning colour instead
                // of an alert.
                Assert.Contains(error, LabelOf(s, "labelSyncResults").Text);
                Assert.Equal(Resource("WarningTextColor"), LabelOf(s, "labelSyncResults").TextColor);
                Assert.Equal(remaining, LabelOf(s, "labelHrsRemaining").Text);
                Assert.Empty(Xamarin.Forms.Alert.Open);
                // Local flights are unchanged: the new flight keeps id 0, shown first and stored
                // last, and sync can be retried.
                Assert.Equal(new long[] { 0, 501, 502 }, Shown(s).Select(f => f.IdFlightFolio));
                Assert.Equal(new long[] { 501, 502, 0 }, Saved(s).Select(f => f.IdFlightFolio));
                Assert.True(s.Get<ToolbarItem>("toolBarSync").IsEnabled);
            }
        }
    }
}
