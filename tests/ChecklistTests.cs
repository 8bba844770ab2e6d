using System;
using System.IO;
using System.Linq;
using Launchpad.GALVADOR.ViewModels;
using Launchpad.GALVADOR.Views;
using Launchpad.LIB.Models.Checklists;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Launchpad.Tests
{
    public class ChecklistTests
    {
        /// <summary>
        /// Mission 101, issue 2 is the one Download loads, and its checklist file lives at this
        /// path; every test reads and writes the file here.
        /// </summary>
        static string FilePath(AppSession s) => Path.Combine(s.Documents, "FOM_101_2", "LPX_checklist.json");

        /// <summary>
        /// Reads the file anew on each call, so an assert sees what the app last wrote rather than
        /// an earlier copy.
        /// </summary>
        static Collection Saved(AppSession s) => JsonConvert.DeserializeObject<Collection>(File.ReadAllText(FilePath(s)));

        /// <summary>
        /// Single throws when no checklist, or more than one across all groups, has that name, so
        /// either case fails the test.
        /// </summary>
        static Checklist Saved(AppSession s, string name) => Saved(s).Groups.SelectMany(g => g.Checklists).Single(c => c.ChecklistName == name);

        /// <summary>HH:mm of the last minute, so that a stamp made just before the minute turned still counts.</summary>
        static string[] Recent => new[] { 0, -60 }.Select(d => DateTime.UtcNow.AddSeconds(d).ToString("HH:mm")).ToArray();

        /// <summary>
        /// Passes when the stamp is within 60 seconds of now, either side.
        /// </summary>
        static void AssertRecent(DateTime stamp) => Assert.Equal(DateTime.UtcNow, stamp, TimeSpan.FromSeconds(60));

        static void Open(AppSession s)
        {
            Shell.Current.GoToTitle("Checklists");
            s.Run();
        }

        static void Tap(AppSession s, View view)
        {
            // First throws if the view has no TapGestureRecognizer; Run then lets the navigation
            // or state change the tap starts finish.
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
            s.Run();
        }

        /// <summary>Taps the checklist's row in the manager, ticks the given checks and goes back.</summary>
        static void Work(AppSession s, string checklist, params string[] checks)
        {
            OpenChecklist(s, checklist);
            foreach (var check in checks)
            {
                var box = AppSession.Views(s.Page).OfType<SfCheckBox>().First(b => b.Text == check);
                // IsChecked is compared with true, so null or false becomes true and true becomes
                // false; naming a check that is already ticked unticks it.
                box.IsChecked = box.IsChecked != true;
            }
            // Going back off the ChecklistPage is the step after which the tests expect the work
            // to be saved and synced.
            Application.Current.SendBackButtonPressed();
            s.Run();
        }

        static void OpenChecklist(AppSession s, string checklist)
        {
            // A checklist row is found as the Grid bound to a ChecklistViewModel with that name;
            // the type check confirms that the tap really opened the checklist.
            Tap(s, AppSession.Views(s.Page).OfType<Grid>().First(g => g.BindingContext is ChecklistViewModel c && c.ChecklistName == checklist));
            Assert.IsType<ChecklistPage>(s.Page);
        }

        /// <summary>The completed time shown beside a group or checklist.</summary>
        static string Time(AppSession s, string name) =>
            ((Label)((Frame)((Grid)AppSession.Views(s.Page).OfType<Label>().First(l => l.Text == name).Parent).Children[0]).Content).Text ?? "";

        static string SendResults(AppSession s) => s.Get<Label>("labelSendResults").Text;

        [Fact]
        public void ChecklistsShowAsGroupsAndAreFetchedWhenMissing()
        {
            using (var s = new AppSession())
            {
                // After Download the file exists; deleting it makes the page find it missing and
                // offer to fetch it from the server.
                s.Download();
                File.Delete(FilePath(s));
                Open(s);
                s.Answer("Try download from server?", "Yes");
                s.Until(() => s.Texts().Contains("Records"));
                // Each group's name is followed by its checklists, and each checklist by a ">"
                // label; the first two texts are the page heading and the sync status.
                Assert.Equal(new[] { "Checklists", "No syncs this session", "Pre-flight", "Site survey", ">", "Aircraft preparation", ">",
                    "Post-flight", "Shutdown", ">", "Records", ">" }, s.Texts());
                Assert.Equal("FOM 101 - Issue 2", s.Page.Title);
                // Four checklists in the file show that the fetched copy was saved to disk.
                Assert.Equal(4, Saved(s).Groups.Sum(g => g.Checklists.Count));
            }
        }

        [Fact]
        public void UnreadableChecklistSaysWhy()
        {
            using (var s = new AppSession())
            {
                s.Download();
                // Text that is not valid JSON, so the file exists but can't be read.
                File.WriteAllText(FilePath(s), "{ not a checklist");
                Open(s);
                Assert.True(s.Until(() => s.Get<StackLayout>("stackMessage").IsVisible));
                // Only the message label is visible, and sync stays disabled.
                Assert.Single(s.Texts());
                Assert.False(s.Get<ToolbarItem>("toolBarSync").IsEnabled);
            }
        }

        [Theory]
        [InlineData(true, "File not found")]
        [InlineData(false, "File not found. Try download when connected")]
        public void MissingChecklistNotFetchedShowsWhy(bool online, string message)
        {
            using (var s = new AppSession())
            {
                s.Download();
                File.Delete(FilePath(s));
                // Offline, the page asks nothing; online, the prompt is answered No. Either way it
                // only shows the message.
                Connectivity.NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
                Open(s);
                if (online)
                    s.Answer("Try download from server?", "No");
                Assert.Equal(new[] { message }, s.Texts());
                Assert.False(s.Get<ToolbarItem>("toolBarSync").IsEnabled);
                Assert.False(File.Exists(FilePath(s)));
                Shell.Current.GoToTitle("Folio");
                s.Run();
                // Leaving the page must not save a checklist that was never loaded.
                Assert.False(File.Exists(FilePath(s)), "leaving wrote a checklist that never loaded");
            }
        }

        [Fact]
        public void CompletingAChecklistStampsItSavesAndUploads()
        {
            using (var s = new AppSession())
            {
                s.Download();
                Open(s);
                // Opening Records and going back without ticking anything leaves the sync status
                // and the server untouched.
                Work(s, "Records");
                Assert.Equal("No syncs this session", SendResults(s));
                Assert.False(s.Server.Uploads.ContainsKey("CHKL|101"));

                Work(s, "Site survey", "Hazards", "Cordon");
                s.Until(() => SendResults(s).StartsWith("Last sync"));
                // The sync label carries an HH:mm UTC stamp, which must be from this minute or the
                // last.
                Assert.Contains(SendResults(s), Recent.Select(t => "Last sync " + t + " UTC"));
                var survey = Saved(s, "Site survey");
                AssertRecent(survey.Completed);
                // The survey counts as completed even though its Landowner item stays unticked.
                Assert.False(survey.Items.Single(i => i.Check == "Landowner").Completed);
                // The server got exactly the text now in the file.
                Assert.Equal(File.ReadAllText(FilePath(s)), s.Server.Uploads["CHKL|101"]);
                // Pre-flight shows no time, because its Aircraft preparation checklist is still
                // open.
                Assert.Equal("", Time(s, "Pre-flight"));
                Assert.Contains(Time(s, "Site survey"), Recent);
            }
        }

        [Fact]
        public void SyncUploadsTheChecklistAndLeavingSavesIt()
        {
            using (var s = new AppSession())
            {
                s.Download();
                Open(s);
                // The toolbar sync uploads with no checklist worked.
                s.Get<ToolbarItem>("toolBarSync").Activate();
                s.Until(() => SendResults(s).StartsWith("Last sync"));
                // The upload is compared with a fresh serialization of the saved collection, not
                // with the raw file text.
                Assert.Equal(JsonConvert.SerializeObject(Saved(s)), s.Server.Uploads["CHKL|101"]);

                File.Delete(FilePath(s));
                Shell.Current.GoToTitle("Folio");
                s.Run();
                // With the file deleted, leaving the page writes it back, and it matches what was
                // uploaded.
                Assert.Equal(s.Server.Uploads["CHKL|101"], File.ReadAllText(FilePath(s)));
            }
        }

        [Fact]
        public void SyncWithoutTheServerSaysUnableToSync()
        {
            using (var s = new AppSession())
            {
                s.Download();
                Open(s);
                // Going offline before the work means the upload must fail while the local save
                // still happens.
                Connectivity.NetworkAccess = NetworkAccess.None;
                Work(s, "Shutdown", "Motors");
                s.Until(() => SendResults(s) == "Unable to sync");
                Assert.Equal("Unable to sync", SendResults(s));
                // Sync stays enabled after the failure, so the pilot can retry.
                Assert.True(s.Get<ToolbarItem>("toolBarSync").IsEnabled);
                Assert.True(Saved(s, "Shutdown").Items.Single(i => i.Check == "Motors").Completed);
                Assert.False(s.Server.Uploads.ContainsKey("CHKL|101"));
            }
        }

        /// <summary>A group is complete, with its latest checklist's time, once all its checklists are; an ignored item counts as done.</summary>
        [Fact]
        public void GroupCompletesWithItsOwnLatestChecklist()
        {
            using (var s = new AppSession())
            {
                s.Download();
                var earlier = DateTime.UtcNow.AddHours(-2);
                var collection = Saved(s);
                // Both Post-flight checklists are marked done, ten minutes apart. With earlier =
                // now minus 2 h, the group should show earlier's HH:mm, the later of the two
                // stamps.
                collection.Groups[1].Checklists[0].Completed = earlier.AddMinutes(-10);
                collection.Groups[1].Checklists[1].Completed = earlier;
                File.WriteAllText(FilePath(s), JsonConvert.SerializeObject(collection));
                Open(s);
                Assert.Equal(earlier.ToString("HH:mm"), Time(s, "Post-flight"));

                Work(s, "Aircraft preparation", "Airframe", "Batteries", "Compass");
                Work(s, "Site survey", "Hazards");
                // Ticking only Hazards leaves the survey incomplete, so Pre-flight stays
                // incomplete even though Aircraft preparation is done.
                Assert.Equal(DateTime.MinValue, Saved(s, "Site survey").Completed);
                Assert.Equal(DateTime.MinValue, Saved(s).Groups[0].Completed);
                Assert.Equal("", Time(s, "Pre-flight"));
                OpenChecklist(s, "Site survey");
                // A 200-unit swipe on the second item shows its Ignore action.
                s.Get<SfListView>("listItems").SwipeItem(1, 200);
                Tap(s, AppSession.Views(s.Page).OfType<Label>().First(l => l.Text == "Ignore"));
                Assert.Contains("ignored", s.Texts());
                Application.Current.SendBackButtonPressed();
                s.Run();

                // Ignoring that item completes the survey and so its group. Post-flight keeps its
                // own stamp rather than taking the new one.
                Assert.Contains(Time(s, "Pre-flight"), Recent);
                Assert.Equal(earlier.ToString("HH:mm"), Time(s, "Post-flight"));
                var groups = Saved(s).Groups;
                AssertRecent(groups[0].Completed);
                // A one-second tolerance allows for the stamp losing precision when it is written
                // to and read back from JSON.
                Assert.Equal(earlier, groups[1].Completed, TimeSpan.FromSeconds(1));
            }
        }

        static void LogoutAndPickMission(AppSession s)
        {
            // Logs out, logs in again, picks the first mission, confirms that its FOM is active
            // and opens Checklists.
            Shell.Current.GoToTitle("Logout");
            s.Answer("log out?", "Yes");
            s.Login();
            s.Get<SfListView>("SfvMissions").TapItem(0);
            s.Answer("FOM #101, issue 2 now active", "OK");
            Open(s);
        }

        /// <summary>
        /// After logging out and in again, the new session's Checklists page shows, keeps and syncs the pilot's work; the last
        /// session's manager (kept by the FOM page's viewer, and never unsubscribed) stays out of it, even one that never loaded.
        /// </summary>
        [Fact]
        public void ChecklistsCarryOnAfterLogoutAndLogin()
        {
            using (var s = new AppSession())
            {
                s.Login();
                Open(s);
                // Before any mission is loaded, the page only says so.
                Assert.Equal(new[] { "No selected mission to display" }, s.Texts());
                Shell.Current.GoToTitle("Missions");
                s.Get<SfListView>("SfvMissions", s.Page).TapItem(0);
                s.Answer("Load FOM #101", "Load");
                s.Answer("Download complete", "OK");
                // The FOM page is visited in the first session, before logging out.
                Shell.Current.GoToTitle("FOM");
                s.Run();
                LogoutAndPickMission(s);
                Work(s, "Site survey", "Hazards", "Cordon");
                s.Until(() => SendResults(s).StartsWith("Last sync"));
                // Matching file and upload show that the new session's manager did the save and
                // the sync.
                Assert.Equal(File.ReadAllText(FilePath(s)), s.Server.Uploads["CHKL|101"]);

                LogoutAndPickMission(s);
                Assert.Equal("FOM 101 - Issue 2", s.Page.Title);
                // The survey's time from the previous session is still shown after logging in
                // again.
                Assert.Contains(Time(s, "Site survey"), Recent);
                Work(s, "Shutdown", "Motors", "Inspection");
                s.Until(() => SendResults(s).StartsWith("Last sync"));
                // Both completions are kept together in the saved file.
                AssertRecent(Saved(s, "Site survey").Completed);
                AssertRecent(Saved(s, "Shutdown").Completed);
                Assert.Equal(File.ReadAllText(FilePath(s)), s.Server.Uploads["CHKL|101"]);
            }
        }
    }
}
