/*
 * Covers the document pages of the app: the mission FOM, NOTAMS and Weather PDFs, the operator's
 * Company Notices, and the Actual weather tab. The tests check that each PDF loads with the
 * mission title, and that a missing mission file can be fetched, declined or reported as
 * unavailable offline. They also check that an unreadable file shows the PDF reader's error and
 * that pages explain a missing login or mission. The Actual tab is checked for fetching, caching
 * and offline reload of observations, and the notices for keeping the newest local file and
 * offering later ones. Most tests start from mission 101 downloaded, and the notices tests from a
 * login only.
 */
using System;
using System.IO;
using System.Linq;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Launchpad.Tests
{
    public class DocumentsTests
    {
        /// <summary>
        /// The mission's folder name under the session documents, holding its PDFs and weather
        /// caches.
        /// </summary>
        const string Mission = "FOM_101_2";

        /// <summary>
        /// Searches the current page's whole view tree. Null means the page is showing a message
        /// instead of a document.
        /// </summary>
        static SfPdfViewer Pdf(AppSession s) => AppSession.Views(s.Page).OfType<SfPdfViewer>().FirstOrDefault();

        static void Go(AppSession s, string title)
        {
            Shell.Current.GoToTitle(title);
            s.Run();
        }

        /// <summary>
        /// Waits for a shown text equal to the given string, so a message that is only contained in
        /// a longer text does not count.
        /// </summary>
        static bool Shows(AppSession s, string text) => s.Until(() => s.Texts().Contains(text));

        /// <summary>
        /// Each mission page shows its own PDF, with the page count expected for that document.
        /// </summary>
        [Theory]
        [InlineData("FOM", 2)]
        [InlineData("NOTAMS", 1)]
        [InlineData("Weather", 1)]
        public void MissionPageLoadsItsPdf(string title, int pages)
        {
            using (var s = new AppSession())
            {
                s.Download(101);
                Go(s, title);
                Assert.True(s.Until(() => Pdf(s) != null));
                // All three mission pages carry the mission name and issue as their title, not the
                // document type.
                Assert.Equal("FOM 101 - Issue 2", s.Page.Title);
                Assert.Equal(pages, Pdf(s).PageCount);
            }
        }

        /// <summary>
        /// A null answer means offline: no download prompt appears and the page asks to try again
        /// when connected. "No" declines the prompt and the file stays missing.
        /// </summary>
        [Theory]
        [InlineData("FOM", "FOM_101_2.pdf", "Yes", null)]
        [InlineData("NOTAMS", "ATNS_101_2.pdf", "Yes", null)]
        [InlineData("Weather", "SAWS_101_2.pdf", "Yes", null)]
        [InlineData("FOM", "FOM_101_2.pdf", "No", "File not found")]
        [InlineData("NOTAMS", "ATNS_101_2.pdf", "No", "File not found")]
        [InlineData("Weather", "SAWS_101_2.pdf", "No", "File not found")]
        [InlineData("FOM", "FOM_101_2.pdf", null, "File not found. Try download when connected")]
        [InlineData("NOTAMS", "ATNS_101_2.pdf", null, "File not found. Try download when connected")]
        [InlineData("Weather", "SAWS_101_2.pdf", null, "File not found. Try download when connected")]
        public void MissingMissionFileIsOfferedForDownload(string title, string file, string answer, string message)
        {
            using (var s = new AppSession())
            {
                s.Download(101);
                string path = Path.Combine(s.Documents, Mission, file);
                // Removing only the one PDF leaves the rest of the downloaded mission in place, so
                // just that page hits the missing-file path.
                File.Delete(path);
                if (answer == null)
                    Connectivity.NetworkAccess = NetworkAccess.None;
                Go(s, title);
                if (answer != null)
                    s.Answer("Try download from server?", answer);
                if (message == null)
                {
                    Assert.True(s.Until(() => Pdf(s) != null));
                    Assert.Equal("FOM 101 - Issue 2", s.Page.Title);
                    // Once the file arrives the temporary "Downloading..." text is gone and the
                    // viewer shows the fetched file.
                    Assert.DoesNotContain("Downloading...", s.Texts());
                    Assert.True(File.Exists(path));
                }
                else
                {
                    Assert.True(Shows(s, message));
                    Assert.Null(Pdf(s));
                    // A declined or impossible download must not leave a file behind.
                    Assert.False(File.Exists(path));
                }
            }
        }

        /// <summary>
        /// Company Notices reads from the operator folder rather than the mission folder, so its
        /// path differs from the three mission cases.
        /// </summary>
        [Theory]
        [InlineData("FOM", "FOM_101_2/FOM_101_2.pdf")]
        [InlineData("NOTAMS", "FOM_101_2/ATNS_101_2.pdf")]
        [InlineData("Weather", "FOM_101_2/SAWS_101_2.pdf")]
        [InlineData("Company Notices", "Operator/LPX/LPX_BN_20261201.pdf")]
        public void UnreadableFileSaysWhy(string title, string file)
        {
            using (var s = new AppSession())
            {
                s.Download(101);
                string path = Path.Combine(s.Documents, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Plain text where a PDF is expected makes the reader fail while parsing.
                File.WriteAllText(path, "not a pdf");
                Go(s, title);
                // The notices page first checks the server for a later file and reports that the
                // latest is loaded before it opens it.
                if (title == "Company Notices")
                    s.Answer("The latest file is loaded.", "OK");
                Assert.True(s.Until(() => s.Texts().Any(t => t.StartsWith("Could not find the version header")))); // the reader's own words
                Assert.Null(Pdf(s));
            }
        }

        [Fact]
        public void WithoutMissionOrLoginThePagesSaySo()
        {
            using (var s = new AppSession())
            {
                // Before login, the notices page asks the user to log on and keeps refresh
                // disabled.
                Go(s, "Company Notices");
                Assert.True(Shows(s, "Log on to view"));
                Assert.False(s.Get<ToolbarItem>("toolBarRefresh").IsEnabled);
                // Logging in without downloading a mission leaves the three mission pages with
                // nothing selected.
                s.Login();
                foreach (var title in new[] { "FOM", "NOTAMS", "Weather" })
                {
                    Go(s, title);
                    Assert.True(Shows(s, "No selected mission to display"), title);
                    Assert.Null(Pdf(s));
                }
            }
        }

        [Fact]
        public void ActualWeatherIsFetchedShownCachedAndReloaded()
        {
            using (var s = new AppSession())
            {
                s.Download(101);
                // Taken before the visit so the Kp check below accepts either the opening time or
                // the current time, in case a three-hour slot ends while the page loads.
                var opened = DateTime.UtcNow;
                Go(s, "Weather");
                Go(s, "Actual");
                var actual = s.Get<ContentPage>("tabActual");
                // The temperature is waited for as a sign the observation has loaded. Per the
                // cached values edited below, 299.6 is shown as 26.5 °C (299.6 − 273.15 = 26.45).
                Assert.True(s.Until(() => s.Texts(actual).Contains("26.5 °C")));
                var texts = s.Texts(actual);
                foreach (var shown in new[] { "clear sky", "340°", "5.1 m/s", "10", "km", "cloud 5%", "03:07", "17:01", "2026-12-10 12:00 UTC" })
                    Assert.Contains(shown, texts);
                // Takes the Kp list of the second entry in the test data. Index t.Hour / 3 picks a
                // three-hour slot, for example 14:00 gives slot 4, and "0.#" drops a trailing zero
                // so 3.0 shows as "Kp 3".
                var today = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "kp.json")))[1]["Kp"];
                Assert.Contains(new[] { opened, DateTime.UtcNow }, t => texts.Contains("Kp " + ((double)today[t.Hour / 3]).ToString("0.#")));
                string folder = Path.Combine(s.Documents, Mission);
                // The visit caches the observation and the Kp data as files with the same numeric
                // suffix in the mission folder, and records the weather in listWxVm.json.
                Assert.True(File.Exists(Path.Combine(folder, "wx1796904000")));
                Assert.True(File.Exists(Path.Combine(folder, "kp1796904000")));
                Assert.Contains("clear sky", File.ReadAllText(Path.Combine(folder, "listWxVm.json")));

                // a later visit, offline, loads the latest cached observation
                File.WriteAllText(Path.Combine(folder, "wx1796990400"), File.ReadAllText(Path.Combine(folder, "wx1796904000"))
                    .Replace("\"Temperature\":299.6", "\"Temperature\":273.15").Replace("\"Visibility\":10000.0", "\"Visibility\":2000.0"));
                // Restarting, logging in and picking the first mission re-activates mission 101
                // the way a user would.
                s.Start();
                s.Login();
                var list = s.Get<Syncfusion.ListView.XForms.SfListView>("SfvMissions");
                list.TapItem(0);
                s.Answer("now active", "OK");
                // Offline, the tab can only fill from the cache, and it must choose the file with
                // the larger suffix.
                Connectivity.NetworkAccess = NetworkAccess.None;
                Go(s, "Weather");
                Go(s, "Actual");
                actual = s.Get<ContentPage>("tabActual");
                Assert.True(s.Until(() => s.Texts(actual).Contains("0.0 °C")));
                Assert.Contains("2000", s.Texts(actual));
                Assert.Contains("m", s.Texts(actual));
            }
        }

        [Fact]
        public void UpdateFetchesAgainAndSaysFailedWhenNothingComesBack()
        {
            using (var s = new AppSession())
            {
                s.Download(101);
                // With no network and nothing cached, the first visit shows no observation.
                Connectivity.NetworkAccess = NetworkAccess.None;
                Go(s, "Weather");
                Go(s, "Actual");
                var actual = s.Get<ContentPage>("tabActual");
                Assert.DoesNotContain("clear sky", s.Texts(actual));
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                // Once back online, Update fetches and caches the observation.
                s.Get<Button>("butUpdate").SendClicked();
                Assert.True(s.Until(() => s.Texts(actual).Contains("clear sky")));
                Assert.True(File.Exists(Path.Combine(s.Documents, Mission, "wx1796904000")));
                Connectivity.NetworkAccess = NetworkAccess.None;
                // A second Update while offline reports failure and keeps the observation already
                // shown.
                s.Get<Button>("butUpdate").SendClicked();
                s.Answer("Update failed", "OK");
                Assert.Contains("clear sky", s.Texts(actual));
            }
        }

        /// <summary>
        /// Folder the operator's notices are stored in.
        /// </summary>
        static string Notices(AppSession s) => Path.Combine(s.Documents, "Operator", "LPX");

        [Fact]
        public void NoticesDownloadTheOperatorsLatestAndRefreshChecksAgain()
        {
            using (var s = new AppSession())
            {
                s.Login();
                Go(s, "Company Notices");
                // With no local notices, the page offers a download. Afterwards only the newest
                // notice file is stored.
                s.Answer("File not found Download from server?", "Yes");
                Assert.True(s.Until(() => Pdf(s) != null));
                Assert.Equal("Company Notices", s.Page.Title);
                Assert.Equal(new[] { "LPX_BN_20261201.pdf" }, Directory.GetFiles(Notices(s)).Select(Path.GetFileName));
                var refresh = s.Get<ToolbarItem>("toolBarRefresh");
                // While the server looks for a later file, refresh stays disabled and no alert is
                // up yet. The "latest file" answer then re-enables it.
                refresh.Activate();
                Assert.Empty(Xamarin.Forms.Alert.Open); // the page goes on while the server looks for a later file
                Assert.False(refresh.IsEnabled); // and takes no second refresh until this one is done
                s.Answer("The latest file is loaded.", "OK");
                Assert.True(s.Until(() => refresh.IsEnabled));
            }
        }

        /// <summary>
        /// A 10-day-old local notice leads to an offer of the later file, and accepting keeps both.
        /// A 100-day-old one is reported as not found and, once declined, leaves no file and no
        /// viewer.
        /// </summary>
        [Theory]
        [InlineData("LPX_BN_20260805.pdf", 10, "Later file available", "Yes", "LPX_BN_20260805.pdf LPX_BN_20261201.pdf")]
        [InlineData("LPX_BN_20260805.pdf", 100, "File not found", "No", "")]
        public void NoticesKeepTheLatestLocalFileAndOfferALaterOne(string local, int age, string message, string answer, string files)
        {
            using (var s = new AppSession())
            {
                s.Login();
                Directory.CreateDirectory(Notices(s));
                string path = Path.Combine(Notices(s), local);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "files", "Uploads", "Operator", "LPX", local), path);
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-age));
                Go(s, "Company Notices");
                s.Answer(message, answer);
                if (answer == "No")
                    s.Answer("File not found!", "OK");
                Func<string> stored = () => string.Join(" ", Directory.GetFiles(Notices(s)).Select(Path.GetFileName).OrderBy(f => f));
                // The wait's result is ignored so that the following Assert.Equal reports the
                // actual file list on failure.
                s.Until(() => stored() == files);
                Assert.Equal(files, stored());
                // A viewer must appear exactly when a notice file remains.
                Assert.Equal(files != "", s.Until(() => Pdf(s) != null, 2));
            }
        }
    }
}
