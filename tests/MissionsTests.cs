/*
 * Drives the missions page of the running app through AppSession and a test server. The tests log
 * in, pull to refresh, tap, swipe and answer alerts, then check the list rows, the cached
 * missionlist.json, the active mission folder and the files a download leaves. Row, Shown, Status
 * and Reset find the list's rows and badges through the list view's display items and views.
 * Several tests download a mission first, and some call s.Start() before logging in again; the
 * Reset tests expect the mission to be active without that call and not active with it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launchpad.GALVADOR;
using Launchpad.GALVADOR.Views;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.Tests
{
    public class MissionsTests
    {
        [Fact]
        public void ListShowsPublishedAndActiveMissionsThroughTheTemplateAndCachesThem()
        {
            using (var s = new AppSession())
            {
                s.Login();
                Assert.Matches(@"^Updated at \d\d:\d\d UTC$", s.Get<Label>("LabelTopMessage").Text);
                // By default only the active and issued missions show, while the cache holds all
                // four in server order, unfiltered.
                Assert.Equal(new long[] { 101, 102 }, Shown(s));
                // The row's label texts in template order, starting with the status badge.
                Assert.Equal(new[] { "Active", "09 Dec", "Gauteng Roads Agency", "Inspection", "FOM 101", "ZT-UAV", "N14 bridge inspection, Lanseria" }, s.Texts(Row(s, 101)));
                Assert.Equal("Issued", s.Texts(Row(s, 102))[0]);
                var cached = JsonConvert.DeserializeObject<List<MissionExchange>>(File.ReadAllText(Path.Combine(s.Documents, "missionlist.json")));
                Assert.Equal(new long[] { 104, 101, 102, 103 }, cached.Select(m => m.IdMission));

                // With show all on, every cached mission is listed, closed and draft ones
                // included.
                s.Get<SfSwitch>("switchShowAll").IsOn = true;
                Assert.Equal(new long[] { 104, 101, 102, 103 }, Shown(s));
                // Each status has its own badge colour.
                Assert.Equal(("Closed", Color.FromHex("#ffba75")), Status(s, 104));
                Assert.Equal(("Draft", Color.FromHex("#75baff")), Status(s, 103));
                Assert.Equal(("Active", Color.MediumSeaGreen), Status(s, 101));
                Assert.False(s.Get<Label>("LabelBottomMessage").IsVisible);
            }
        }

        [Fact]
        public void ListSaysWhyItIsEmpty()
        {
            using (var s = new AppSession())
            {
                // Opened and pulled without a login, the page asks for a login and writes no cache
                // file.
                Shell.Current.GoToTitle("Missions");
                s.Run();
                s.Get<Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh>("pullToRefresh").Pull();
                s.Run();
                Assert.Equal("Login to view", s.Get<Label>("LabelTopMessage").Text);
                Assert.False(File.Exists(Path.Combine(s.Documents, "missionlist.json")));

                // With every mission closed on the server, the list is empty and says so.
                s.Server.Data.Missions.ForEach(m => m.MissionStatus = MissionState.Closed);
                s.Login();
                Assert.Empty(Shown(s));
                Assert.Contains("No missions available", s.Texts());
            }
        }

        [Fact]
        public void PullRefreshesAndOfflineTheCachedListComesBack()
        {
            using (var s = new AppSession())
            {
                s.Login();
                s.Server.Data.Missions.Find(m => m.IdMission == 102).MissionStatus = MissionState.Closed;
                s.Get<Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh>("pullToRefresh").Pull();
                // The busy popup is checked right after the pull, before the server's answer is
                // processed.
                Assert.True(s.Get<Syncfusion.XForms.PopupLayout.SfPopupLayout>("busyPopup").IsOpen, "refreshing shows while the server answers");
                // Until keeps the app running until the list matches, here only 101 once 102 is
                // closed.
                Assert.True(s.Until(() => Shown(s).SequenceEqual(new long[] { 101 })));
                Assert.False(s.Get<Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh>("pullToRefresh").IsRefreshing);

                // After s.Start() and with network access off, logging in from Home brings back
                // the cached list, which the pull left holding only 101.
                s.Start();
                Connectivity.NetworkAccess = NetworkAccess.None;
                Shell.Current.GoToTitle("Home");
                s.Run();
                s.Get<Entry>("entryPassword").Text = "pilot123";
                s.Get<Button>("buttonLogin").SendClicked();
                Assert.True(s.Until(() => s.Page is MissionsPage && s.Texts().Contains("No connection, previous list restored")));
                Assert.Equal(new long[] { 101 }, Shown(s));
            }
        }

        [Fact]
        public void TappingADownloadedMissionMakesItActive()
        {
            using (var s = new AppSession())
            {
                // The folder name is built from the FOM number and issue, so mission 101 issue 2
                // gives FOM_101_2.
                s.Download(101);
                s.Start();
                s.Login();
                s.TapMission(101);
                s.Answer("FOM #101, issue 2 now active.", "OK");
                Assert.Equal("FOM_101_2", App.SessionSettings.MissionFolder);
                Assert.True(((MissionExchange)Row(s, 101).BindingContext).IsSelected);
                Assert.Empty(Alert.Open);
            }
        }

        [Fact]
        public void OnlyPublishedOrActiveMissionsOpenAndCancelKeepsTheActiveOne()
        {
            using (var s = new AppSession())
            {
                // Closed 104 answers Locked; 102 asks to change first, and cancelling either that
                // or the load question keeps 101 active and creates no folder.
                s.Download(101);
                s.Get<SfSwitch>("switchShowAll").IsOn = true;
                s.TapMission(104);
                s.Answer("Locked", "OK");
                s.TapMission(102);
                s.Answer("Change to FOM #102?", "Cancel");
                s.TapMission(102);
                s.Answer("Change to FOM #102?", "Continue");
                s.Answer("Load FOM #102, Issue 1 data from the server?", "Cancel");
                Assert.Equal("FOM_101_2", App.SessionSettings.MissionFolder);
                Assert.True(((MissionExchange)Row(s, 101).BindingContext).IsSelected);
                Assert.False(Directory.Exists(Path.Combine(s.Documents, "FOM_102_1")));
                Assert.Empty(Alert.Open);
            }
        }

        [Fact]
        public void FailedInitialiseActivatesNothing()
        {
            using (var s = new AppSession())
            {
                s.Login();
                // Stopping the web server makes the download after Load fail.
                System.Threading.Tasks.Task.Run(() => s.Web.StopAsync()).Wait();
                s.TapMission(102);
                s.Answer("Load FOM #102", "Load");
                s.Answer("Download failed", "OK");
                Assert.IsType<MissionsPage>(s.Page);
                Assert.Null(App.SessionSettings.MissionFolder);
                // No shown row is selected after the failure.
                Assert.DoesNotContain(Shown(s), id => ((MissionExchange)Row(s, id).BindingContext).IsSelected);
                Assert.False(Directory.Exists(Path.Combine(s.Documents, "FOM_102_1")));
            }
        }

        /// <summary>
        /// Each step reports done or error; 101 has site and land owner permission steps, and its
        /// permission error turns the outcome into Completed with errors.
        /// </summary>
        [Theory]
        [InlineData(101, "Completed with errors.", "Field Operations Manual done. Faz done. Site done. Land Owner Permission error. NOTAMs done. Weather done. Checklist done.",
            "ATNS_101_2.pdf FAZ_101_2.pdf FOM_101_2.pdf LPX_checklist.json SAWS_101_2.pdf SITE_101_2.pdf mission.json")]
        [InlineData(102, "Completed.", "Field Operations Manual done. Faz done. NOTAMs done. Weather done. Checklist done.",
            "ATNS_102_1.pdf FAZ_102_1.pdf FOM_102_1.pdf LPX_checklist.json SAWS_102_1.pdf mission.json")]
        public void DownloadFillsTheMissionFolderAndClosesThePage(long id, string outcome, string rows, string files)
        {
            using (var s = new AppSession())
            {
                var downloaded = new Downloaded();
                // The page announces it is done through MessagingCenter, so the test can read its
                // texts after it has closed.
                MessagingCenter.Subscribe<DownloadMissionPage>(downloaded, "MissionDownloaded", downloaded.Take);
                s.Download(id);

                var texts = s.Texts(downloaded.Page);
                // The first text and the last two are dropped, leaving the step rows.
                Assert.Equal(rows, string.Join(" ", texts.Skip(1).Take(texts.Count - 3)));
                Assert.Equal(outcome + " Closing page...", texts[^2]);
                Assert.IsType<MissionsPage>(s.Page);
                Assert.Equal(("Active", Color.MediumSeaGreen), Status(s, id));
                Assert.True(((MissionExchange)Row(s, id).BindingContext).IsSelected);

                var folder = Path.Combine(s.Documents, App.SessionSettings.MissionFolder);
                // Log files are left out; the ordinal sort puts upper-case names before
                // mission.json whatever the culture.
                Assert.Equal(files, string.Join(" ", Directory.GetFiles(folder).Select(Path.GetFileName).Where(n => !n.EndsWith(".log")).OrderBy(n => n, System.StringComparer.Ordinal)));
                Assert.Equal(id, JsonConvert.DeserializeObject<MissionDetailExchange>(File.ReadAllText(Path.Combine(folder, "mission.json"))).IdMission);
            }
        }

        [Theory]
        [InlineData("Continue", typeof(DownloadMissionPage))]
        [InlineData("Cancel", typeof(MissionsPage))]
        public void BackWhileDownloadingAsksBeforeLeaving(string button, System.Type staysOn)
        {
            using (var s = new AppSession())
            {
                s.Login();
                s.TapMission(102);
                s.Alert().Answer("Load");
                Assert.True(s.Until(() => s.Page is DownloadMissionPage));
                Application.Current.SendBackButtonPressed();
                s.Answer("Busy downloading", button);
                Assert.IsType(staysOn, s.Page);
                s.Answer("Download complete", "OK");
                Assert.IsType<MissionsPage>(s.Page);
                Assert.True(File.Exists(Path.Combine(s.Documents, "FOM_102_1", "LPX_checklist.json")));
            }
        }

        /// <summary>
        /// A download page left behind still finishes and raises its own completion alert;
        /// answering it must leave the newer download page open.
        /// </summary>
        [Fact]
        public void ADownloadLeftBehindDoesNotCloseTheNextOne()
        {
            using (var s = new AppSession())
            {
                s.Login();
                s.TapMission(102);
                s.Alert().Answer("Load");
                Assert.True(s.Until(() => s.Page is DownloadMissionPage));
                var left = s.Page;
                Application.Current.SendBackButtonPressed();
                s.Answer("Busy downloading", "Cancel");
                s.TapMission(101);
                s.Answer("Change to FOM #101?", "Continue");
                s.Answer("Load FOM #101", "Load");
                Assert.True(s.Until(() => s.Page is DownloadMissionPage && s.Page != left));
                var next = s.Page;
                s.Answer("Download complete", "OK"); // the one left behind
                Assert.Same(next, s.Page);
                s.Answer("Download complete", "OK");
                Assert.IsType<MissionsPage>(s.Page);
            }
        }

        [Fact]
        public void ResetAsksThenDeletesTheFolderOfAMissionNotActive()
        {
            using (var s = new AppSession())
            {
                // After s.Start() and a login, mission 101 is downloaded but not active, so it can
                // be reset; Cancel keeps its files and Reset deletes the folder.
                s.Download(101);
                s.Start();
                s.Login();
                Reset(s, 101);
                s.Answer("FOM 101 2 Mission details saved to the device will be deleted.", "Cancel");
                Assert.True(File.Exists(Path.Combine(s.Documents, "FOM_101_2", "mission.json")));
                Reset(s, 101);
                s.Answer("FOM 101 2 Mission details saved to the device will be deleted.", "Reset");
                Assert.False(Directory.Exists(Path.Combine(s.Documents, "FOM_101_2")));
            }
        }

        [Fact]
        public void ResetRefusesTheActiveMissionAndOneNeverDownloaded()
        {
            using (var s = new AppSession())
            {
                // Straight after the download 101 is active, so reset is refused, and 102 has no
                // folder to delete.
                s.Download(101);
                Reset(s, 101);
                s.Answer("FOM 101 2 The active mission cannot be removed.", "OK");
                Reset(s, 102);
                s.Answer("FOM 102 1 The mission FOM has not been downloaded or can't be found.", "Cancel");
                Assert.True(File.Exists(Path.Combine(s.Documents, "FOM_101_2", "mission.json")));
                Assert.Empty(Alert.Open);
            }
        }

        /// <summary>Keeps the download page that said it was done (held weakly by MessagingCenter, as a page is).</summary>
        private class Downloaded
        {
            public DownloadMissionPage Page;
            public void Take(DownloadMissionPage page) => Page = page;
        }

        private static SfListView List(AppSession s) => s.Get<SfListView>("SfvMissions");

        /// <summary>
        /// Ids of the rows the list displays after its filter, in display order.
        /// </summary>
        private static List<long> Shown(AppSession s) => List(s).DataSource.DisplayItems.Cast<MissionExchange>().Select(m => m.IdMission).ToList();

        /// <summary>
        /// Finds the row whose bound mission has this id; First throws when no such row is there.
        /// </summary>
        private static View Row(AppSession s, long id) =>
            List(s).LogicalChildren.OfType<View>().First(v => ((MissionExchange)v.BindingContext).IdMission == id);

        /// <summary>
        /// The first frame in a row is its status badge: its label's text and its background
        /// colour.
        /// </summary>
        private static (string, Color) Status(AppSession s, long id)
        {
            var frame = AppSession.Views(Row(s, id)).OfType<Frame>().First();
            return (((Label)frame.Content).Text, frame.BackgroundColor);
        }

        /// <summary>Swipes the mission's row and taps Reset.</summary>
        private static void Reset(AppSession s, long id)
        {
            // Swipes the row at the mission's index in the shown list by 200 to reveal its swipe
            // template.
            List(s).SwipeItem(Shown(s).IndexOf(id), 200);
            View view = AppSession.Views(List(s)).OfType<Label>().Last(l => l.Text == "Reset");
            // The tap recognizer may sit on a parent, so climb from the Reset label until a view
            // carries one.
            while (!view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                view = (View)view.Parent;
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
            s.Run();
        }
    }
}
