/*
 * Exercises the mission-closing report page against a session with mission 101 downloaded. One
 * test checks that report text survives leaving and reopening the page. One checks that a
 * confirmed close uploads the checklist, weather actions, report and distribution and marks the
 * mission Closed everywhere. Others check that each early stop (offline, cancelled checklist
 * prompt, cancelled lock confirmation) leaves server, disk and session untouched, and that a
 * server-side flight mismatch is reported while the page keeps responding. The helpers read state
 * straight from the downloaded mission folder and from the test server's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launchpad.GALVADOR;
using Launchpad.GALVADOR.Views;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Checklists;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.Tests
{
    public class CloseTests
    {
        /// <summary>
        /// Every local file these tests inspect sits in this downloaded mission folder under the
        /// session's documents directory.
        /// </summary>
        private static string Folder(AppSession s) => Path.Combine(s.Documents, "FOM_101_2");

        /// <summary>
        /// Reads mission.json from disk on each call, so an assertion sees what the app actually
        /// wrote rather than an in-memory copy.
        /// </summary>
        private static MissionDetailExchange LocalMission(AppSession s) =>
            JsonConvert.DeserializeObject<MissionDetailExchange>(File.ReadAllText(Path.Combine(Folder(s), "mission.json")));

        /// <summary>
        /// Find returns null when mission 101 is absent from the server data, and reading
        /// MissionStatus would then throw.
        /// </summary>
        private static MissionState ServerState(AppSession s) => s.Server.Data.Missions.Find(m => m.IdMission == 101).MissionStatus;

        /// <summary>
        /// Run lets the navigation finish, and the type check makes later Get calls resolve against
        /// ClosePage rather than the previous page.
        /// </summary>
        private static void OpenReport(AppSession s)
        {
            Shell.Current.GoToTitle("Report");
            s.Run();
            Assert.IsType<ClosePage>(s.Page);
        }

        /// <summary>
        /// First throws when no chip carries that text, so a renamed addressee fails here instead
        /// of silently selecting nothing.
        /// </summary>
        private static void TapChip(AppSession s, string text) =>
            s.Get<SfChipGroup>("chipsAdressees").Items.First(c => c.Text == text).SendClicked();

        [Fact]
        public void ReportTextIsKeptWhenLeavingAndComesBack()
        {
            using (var s = new AppSession())
            {
                s.Download();
                OpenReport(s);
                s.Get<Editor>("editorReport").Text = "Deck and piers inspected";
                TapChip(s, "Security");
                // One tap selects exactly that chip, and the later distribution upload relies on
                // this selection.
                Assert.Equal(new[] { "Security" }, s.Get<SfChipGroup>("chipsAdressees").SelectedItems.Cast<SfChip>().Select(c => c.Text));
                // Leaving the page is what writes report.txt. The file assertion that follows
                // proves the save happens on leave, before the page is opened again.
                Shell.Current.GoToTitle("Missions");
                s.Run();
                Assert.Equal("Deck and piers inspected", File.ReadAllText(Path.Combine(Folder(s), "report.txt")));
                OpenReport(s);
                // The reopened page fills the editor back from report.txt.
                Assert.Equal("Deck and piers inspected", s.Get<Editor>("editorReport").Text);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PilotClosesTheMission(bool checklistComplete)
        {
            using (var s = new AppSession())
            {
                s.Download();
                Shell.Current.GoToTitle("Weather");
                // Visiting Weather produces listWxVm.json, which closing later uploads as the
                // weather actions. Without it there would be nothing to compare the ACTW upload
                // against.
                Assert.True(s.Until(() => File.Exists(Path.Combine(Folder(s), "listWxVm.json"))), "no weather actions kept");
                var checklistFile = Path.Combine(Folder(s), "LPX_checklist.json");
                // Marking every group Completed makes the app treat the checklist as complete, so
                // the "Checklist incomplete" prompt is skipped in that case.
                if (checklistComplete)
                {
                    var checklist = JsonConvert.DeserializeObject<Collection>(File.ReadAllText(checklistFile));
                    checklist.Groups.ForEach(g => g.Completed = DateTime.UtcNow);
                    File.WriteAllText(checklistFile, JsonConvert.SerializeObject(checklist));
                }
                OpenReport(s);
                s.Get<Editor>("editorReport").Text = "All spans done";
                TapChip(s, "Safety");
                s.Get<Button>("butPublish").SendClicked();
                // The prompts come in a fixed order: the checklist warning (only when incomplete),
                // then the lock confirmation, then the closed notice.
                if (!checklistComplete)
                    s.Answer("Checklist incomplete", "Continue");
                s.Answer("Closing the mission will lock it from further changes", "Continue");
                s.Answer("The mission has been closed.", "OK");

                Assert.True(s.Until(() => s.Page is MissionsPage), "not back on Missions");
                var listed = (List<MissionExchange>)s.Get<SfListView>("SfvMissions").ItemsSource;
                Assert.Equal((int)MissionState.Closed, listed.Single(m => m.IdMission == 101).MissionStatus);
                // A closed mission is also cleared from the session: no mission id of 1 or more
                // and no mission folder.
                Assert.True(App.SessionSettings.MissionId < 1 && App.SessionSettings.MissionFolder == null);
                Assert.Equal(MissionState.Closed, LocalMission(s).MissionStatus);
                Assert.Equal(MissionState.Closed, ServerState(s));
                // Uploads are keyed "KIND|missionId", and the checklist upload must match the file
                // on disk exactly.
                Assert.Equal(File.ReadAllText(checklistFile), s.Server.Uploads["CHKL|101"]);
                Assert.Equal(File.ReadAllText(Path.Combine(Folder(s), "listWxVm.json")), s.Server.Uploads["ACTW|101"]);
                Assert.Equal("All spans done", s.Server.Uploads["REPORT|101"]);
                // Selecting only the Safety chip gives a distribution object whose Safety flag
                // reads "true".
                Assert.Equal("true", (string)JObject.Parse(s.Server.Uploads["DISTRIBUTION|101"])["Safety"]);
            }
        }

        [Theory]
        [InlineData("offline")]
        [InlineData("checklist")]
        [InlineData("confirm")]
        public void CloseStopsBeforeAnythingIsSent(string stop)
        {
            using (var s = new AppSession())
            {
                s.Download();
                OpenReport(s);
                // Going offline before publishing brings up the connection alert in place of the
                // checklist prompt, so nothing further is asked.
                if (stop == "offline")
                    Connectivity.NetworkAccess = NetworkAccess.None;
                s.Get<Button>("butPublish").SendClicked();
                if (stop == "offline")
                    s.Answer("An internet connection is required to close the mission.", "OK");
                else
                    s.Answer("Checklist incomplete", stop == "checklist" ? "Cancel" : "Continue");
                if (stop == "confirm")
                    s.Answer("Closing the mission will lock it", "Cancel");

                // Whichever way it stops, no alert may remain open, the page stays put, nothing is
                // uploaded, and both copies of the mission stay Active with the session still on
                // 101.
                s.Run();
                Assert.Empty(Alert.Open);
                Assert.IsType<ClosePage>(s.Page);
                Assert.False(s.Server.Uploads.ContainsKey("CHKL|101"));
                Assert.Equal(MissionState.Active, ServerState(s));
                Assert.Equal(MissionState.Active, LocalMission(s).MissionStatus);
                Assert.Equal(101, App.SessionSettings.MissionId);
            }
        }

        [Fact]
        public void ServerListsWhatToCorrectWhenTheFlightsDiffer()
        {
            using (var s = new AppSession())
            {
                s.Download();
                OpenReport(s);
                // Another crew member logs a flight on the server after the page synced its flights.
                var subscriber = new object();
                // Adding flight 901 straight into the server's list after the page's own flight
                // sync makes the server and local folios disagree when the close is checked.
                var held = s.Server.Data.Flights;
                MessagingCenter.Subscribe<ClosePage, List<FlightFolioModel>>(subscriber, "FlightsSynced", (page, flights) =>
                    held.Add(new FlightFolioModel { IdFlightFolio = 901, IdMission = 101, FolioStatus = "O", Registration = "ZT-UAV" }));
                // Once publish is disabled for the check, the main thread must get to other work before the answer.
                // (the button comes from the sender: a capture beside `held` would keep this run's pages alive)
                bool respondedDuringCheck = false;
                // When publish turns disabled, a main-thread callback is queued. It only records
                // true if it runs while publish is still disabled and no alert is up, that is,
                // while the server check is still in flight.
                s.Get<Button>("butPublish").PropertyChanged += (o, e) =>
                {
                    var publish = (Button)o;
                    if (e.PropertyName == nameof(Button.IsEnabled) && !publish.IsEnabled)
                        Device.BeginInvokeOnMainThread(() => respondedDuringCheck = !publish.IsEnabled && Alert.Open.Count == 0);
                };
                s.Get<Button>("butPublish").SendClicked();
                s.Answer("Checklist incomplete", "Continue");
                s.Answer("Closing the mission will lock it", "Continue");
                // This alert is the server's answer to the pre-close check, not the success
                // notice.
                var alert = s.Alert();
                Assert.True(respondedDuringCheck, "the page was held while the server checked");
                // Only the flight folios differ, so the message lists them under the heading and
                // does not mention checklists.
                Assert.StartsWith("Correct the following before closing:" + Environment.NewLine + "  - The flight folios differ", alert.Message);
                Assert.DoesNotContain("checklists differ", alert.Message);
                alert.Answer("OK");
                s.Run();
                GC.KeepAlive(subscriber);
                Assert.IsType<ClosePage>(s.Page);
                // After the failed check, publish is enabled again and the mission stays Active on
                // both sides.
                Assert.True(s.Get<Button>("butPublish").IsEnabled);
                Assert.Equal(MissionState.Active, ServerState(s));
                Assert.Equal(MissionState.Active, LocalMission(s).MissionStatus);
            }
        }
    }
}
