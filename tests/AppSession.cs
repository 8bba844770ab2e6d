using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Launchpad.GALVADOR;
using Launchpad.GALVADOR.Models;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using Launchpad.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launchpad.Tests
{
    /// <summary>
    /// One run of the app as the head starts it: a home of its own, the server stand-in on a free loopback port,
    /// new App() sent start, and the main thread pumped by the test.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        /// <summary>
        /// Each session gets a fresh folder under the temp path, so files one test leaves behind
        /// never show up in the next. Dispose deletes it.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "launchpad-" + Guid.NewGuid().ToString("N"));
        public readonly WebApplication Web;
        public App App;

        public AppSession(bool start = true)
        {
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            // The tests read the app's files from Documents under this home. See Documents, Log
            // and the checklist and report paths.
            Environment.SetEnvironmentVariable("HOME", Home);
            // Port 0 asks the OS for a free port. The real address is read back from Web.Urls on
            // the next lines.
            Web = LaunchpadServerHost.Start("http://127.0.0.1:0");
            MainLoop.Install();
            // The trailing slash makes relative request paths append to the base address instead
            // of replacing its last segment.
            Preferences.Set("ApiBaseAddress", Web.Urls.First() + "/");
            if (start)
                Start();
        }

        public LaunchpadServer Server => Web.Services.GetRequiredService<LaunchpadServer>();
        public string Documents => Path.Combine(Home, "Documents");
        public Page Page => Application.Current.VisiblePage;

        /// <summary>Starts the app anew in the same home, as after the phone closed it.</summary>
        public void Start()
        {
            // Alerts left over from the previous run would otherwise be returned first by Alert().
            lock (Xamarin.Forms.Alert.Open) Xamarin.Forms.Alert.Open.Clear();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            App.SessionUser = new UserModel() { SiteRole = UserRole.None };
            App.SessionSettings = new MissionSettings();
            // Page statics outlive the App instance. Resetting them to "" (or null for
            // _currentMission) makes the restart look like a fresh process.
            foreach (var field in typeof(App).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Page)))
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic)).Where(f => f.Name.StartsWith("_current")))
                field.SetValue(null, field.Name == "_currentMission" ? null : "");
            // a view a page keeps in a static field (FomPage's PDF viewer) would hold the last run's Shell alive
            foreach (var field in typeof(App).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Page)))
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic)).Where(f => typeof(Element).IsAssignableFrom(f.FieldType)))
                field.SetValue(null, null);
            // The app must be created and sent start before the pump runs, or the start-up work
            // has nothing to run on.
            App = new App();
            App.SendStart();
            Run();
        }

        /// <summary>
        /// Returns false on timeout instead of throwing. Callers assert the result only where a
        /// timeout must fail the test.
        /// </summary>
        public bool Until(Func<bool> done, int seconds = 10) => MainLoop.RunUntil(done, TimeSpan.FromSeconds(seconds));

        /// <summary>Lets what is under way on the main thread go on for a moment.</summary>
        public void Run(int milliseconds = 300)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // The pump is capped at 5 s, so asking for more than 5000 ms still stops after 5 s.
            MainLoop.RunUntil(() => DateTime.UtcNow > end, TimeSpan.FromSeconds(5));
        }

        /// <summary>The view that the page on screen (or the given page) names so in its XAML.</summary>
        public T Get<T>(string name, Page page = null)
        {
            page = page ?? Page;
            // GetField never returns private fields declared on a base type, so each base class is
            // searched in turn.
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(page);
            }
            throw new KeyNotFoundException(name);
        }

        public Alert Alert()
        {
            // Waits up to 10 s and always returns the oldest open alert.
            Assert.True(Until(() => Xamarin.Forms.Alert.Open.Count > 0), "no alert came");
            return Xamarin.Forms.Alert.Open[0];
        }

        /// <summary>Answers the alert that the page shows, after checking its message.</summary>
        public void Answer(string message, string button)
        {
            var alert = Alert();
            // Title and message are joined, so the expected text may come from either one.
            Assert.Contains(message, alert.Title + " " + alert.Message);
            alert.Answer(button);
            Run();
        }

        /// <summary>Every visible view under the element, in order.</summary>
        public static IEnumerable<Element> Views(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                // A hidden view is skipped along with everything under it.
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var inner in Views(child))
                    yield return inner;
            }
        }

        public List<string> Texts(Element element = null) =>
            Views(element ?? Page).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();

        public void Login(string email = "pilot@lpx.test", string password = "pilot123")
        {
            Shell.Current.GoToTitle("Home");
            Run();
            Get<Entry>("entryUserName").Text = email;
            Get<Entry>("entryPassword").Text = password;
            Get<Button>("buttonLogin").SendClicked();
            // The wait's result is not asserted. A login that never reaches Missions fails later,
            // at the first lookup.
            Until(() => Page.Title == "Missions" && Texts().Any(t => t.StartsWith("Updated at")));
        }

        /// <summary>Logs in, taps the mission in the Missions list, loads it and waits for the download to finish.</summary>
        public void Download(long missionId = 101)
        {
            Login();
            TapMission(missionId);
            Answer("Load FOM #" + missionId, "Load");
            Answer("Download complete", "OK");
        }

        /// <summary>Taps the mission's row in the Missions list.</summary>
        public void TapMission(long missionId)
        {
            var list = Get<Syncfusion.ListView.XForms.SfListView>("SfvMissions");
            // A mission missing from the list gives index -1.
            list.TapItem(list.DataSource.DisplayItems.Cast<MissionExchange>().ToList().FindIndex(m => m.IdMission == missionId));
            Run();
        }

        public string Log(string file) => File.ReadAllText(Path.Combine(Documents, file));

        public void Dispose()
        {
            // Stopping runs on the thread pool, away from the main-thread context, so blocking on
            // Wait cannot hold up its own continuations.
            System.Threading.Tasks.Task.Run(() => Web.StopAsync()).Wait();
            // Clears the context so nothing afterwards posts to this session's loop.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Environment.SetEnvironmentVariable("HOME", null);
            // A file still held open leaves the folder behind rather than failing the test.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
