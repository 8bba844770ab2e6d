/*
 * Tests login, remember-me, offline login, logout and sleep/resume through an AppSession. The
 * tests drive controls by their names, drive Shell menu items by their text, and check App's
 * static session state, Preferences and log files. The offline tests set
 * Connectivity.NetworkAccess to None before tapping Login. Where an earlier login is needed, they
 * first log in online and call s.Start.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Launchpad.GALVADOR;
using Launchpad.GALVADOR.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Launchpad.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// The offline refusal shows this text both for a wrong password and when no earlier login
        /// exists.
        /// </summary>
        const string NoMatch = "No internet connection. Credentials do not match last login";

        /// <summary>Types the email and password on the Home page and taps Login, as a finger does.</summary>
        static void TapLogin(AppSession s, string email, string password)
        {
            Shell.Current.GoToTitle("Home");
            // s.Run is called after going to Home and again after the click, before the caller
            // reads the page.
            s.Run();
            s.Get<Entry>("entryUserName").Text = email;
            s.Get<Entry>("entryPassword").Text = password;
            s.Get<Button>("buttonLogin").SendClicked();
            s.Run();
        }

        /// <summary>
        /// Single throws unless exactly one menu item is titled Logout.
        /// </summary>
        static void TapLogout() => Shell.Current.MenuItems.Single(m => m.Text == "Logout").Activate();

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RememberMeFillsTheLoginAtTheNextStart(bool remember)
        {
            using (var s = new AppSession())
            {
                s.Get<CheckBox>("checkBoxRememberMe").IsChecked = remember;
                // Ticking the box must also set the Home page's rememberMe field.
                Assert.Equal(remember, ((HomePage)s.Page).rememberMe);
                s.Login();
                Assert.IsType<MissionsPage>(s.Page);
                Shell.Current.GoToTitle("Home");
                s.Run();
                // Back on Home within the same session, the password stays filled only when
                // remember is true.
                Assert.Equal(remember ? "pilot123" : "", s.Get<Entry>("entryPassword").Text);
                // The default is the opposite of the expected value, so a missing key fails the
                // assertion instead of passing by chance.
                Assert.Equal(remember, Preferences.Get("rememberMe", !remember));

                // After s.Start the email is still filled either way, and the password only when
                // remember was on.
                s.Start();
                Assert.IsType<HomePage>(s.Page);
                Assert.True(s.Get<CheckBox>("checkBoxRememberMe").IsChecked == remember);
                Assert.Equal("pilot@lpx.test", s.Get<Entry>("entryUserName").Text);
                Assert.Equal(remember ? "pilot123" : "", s.Get<Entry>("entryPassword").Text);
                // The version label must look like "v1.2.3 (45)": three dotted numbers, a space,
                // then a number in brackets.
                Assert.Matches(new Regex(@"^v\d+\.\d+\.\d+ \(\d+\)$"), s.Get<Label>("labelVersion").Text);
            }
        }

        [Fact]
        public void OfflineLoginWithTheLastCredentialsGoesToMissions()
        {
            using (var s = new AppSession())
            {
                s.Login();
                s.Start();
                // Network access is cut only after Start, so the earlier s.Login ran with the
                // default connectivity.
                Connectivity.NetworkAccess = NetworkAccess.None;
                TapLogin(s, "pilot@lpx.test", "pilot123");
                Assert.True(s.Until(() => s.Page is MissionsPage));
                Assert.Equal(11, App.SessionUser.IdPersonnel);
                // A successful offline login is written to lpx_user.log, while refusals go to
                // app.log.
                Assert.Contains("pilot@lpx.test logged in off-line", s.Log("lpx_user.log"));
            }
        }

        [Theory]
        [InlineData("pilot@lpx.test", "wrong", true)]
        [InlineData("pilot@lpx.test", "pilot123", false)]
        public void OfflineLoginNotMatchingTheLastLoginIsRefused(string email, string password, bool loggedInBefore)
        {
            using (var s = new AppSession())
            {
                // The wrong-password case has a stored last login to compare against. The
                // right-password case has none, so it shows that an offline login needs an earlier
                // login.
                if (loggedInBefore)
                {
                    s.Login();
                    s.Start();
                }
                Connectivity.NetworkAccess = NetworkAccess.None;
                TapLogin(s, email, password);
                Assert.IsType<HomePage>(s.Page);
                Assert.Equal(NoMatch, s.Get<Label>("labelLoginMessage").Text);
                // An IdPersonnel of 0 means no user was put into the session.
                Assert.Equal(0, App.SessionUser.IdPersonnel);
                Assert.Contains(email + " failed off-line log in", s.Log("app.log"));
            }
        }

        [Theory]
        [InlineData(false, "Close session and log out?", "lpx_user.log")]
        [InlineData(true, "Close selected mission and log out?", "FOM_101_2/mission.log")]
        public void LogoutClearsTheSessionAndShowsHomeAgain(bool missionActive, string prompt, string log)
        {
            using (var s = new AppSession())
            {
                if (missionActive)
                    s.Download(101);
                else
                    s.Login();
                var shell = Shell.Current;
                TapLogout();
                s.Answer(prompt, "Yes");

                // Answering Yes replaces the Shell instance, though MainPage is still an AppShell.
                Assert.NotSame(shell, Shell.Current);
                Assert.IsType<AppShell>(Application.Current.MainPage);
                Assert.IsType<HomePage>(s.Page);
                Assert.Equal(0, App.SessionUser.IdPersonnel);
                // Logout clears both the user and the selected mission.
                Assert.Equal(0, App.SessionSettings.MissionId);
                Assert.True(s.Get<Button>("buttonLogin").IsEnabled);
                Assert.True(s.Get<Entry>("entryPassword").IsEnabled);
                Assert.Equal("Log in to continue...", s.Get<Label>("labelActionMessage").Text);
                Assert.Contains("pilot@lpx.test logged out", s.Log(log));
            }
        }

        [Fact]
        public void LogoutCancelledLeavesTheSessionAsItWas()
        {
            using (var s = new AppSession())
            {
                s.Download(101);
                var shell = Shell.Current;
                var page = s.Page;
                TapLogout();
                // Cancel must leave the Shell, the current page, the user and mission 101
                // untouched.
                s.Answer("Close selected mission and log out?", "Cancel");

                Assert.Same(shell, Shell.Current);
                Assert.Same(page, s.Page);
                Assert.Equal(11, App.SessionUser.IdPersonnel);
                Assert.Equal(101, App.SessionSettings.MissionId);
                Assert.DoesNotContain("logged out", s.Log("FOM_101_2/mission.log"));
                Shell.Current.GoToTitle("Home");
                s.Run();
                // Home still shows the logged-in state, with the login button disabled.
                Assert.Equal("Logged in", s.Get<Label>("labelActionMessage").Text);
                Assert.False(s.Get<Button>("buttonLogin").IsEnabled);
            }
        }

        [Fact]
        public void SleepAndResumeAreLoggedEachTime()
        {
            using (var s = new AppSession())
            {
                // Two cycles check that each event is logged every time, not only the first time.
                for (int i = 0; i < 2; i++)
                {
                    Application.Current.SendSleep();
                    s.Run();
                    Application.Current.SendResume();
                    s.Run();
                }
                var log = s.Log("app.log");
                Assert.Equal(2, Regex.Matches(log, "App going to sleep\\.").Count);
                Assert.Equal(2, Regex.Matches(log, "App resuming\\.").Count);
                // Comparing the last positions checks that the final resume came after the final
                // sleep, matching the order the events were sent.
                Assert.True(log.LastIndexOf("App going to sleep.") < log.LastIndexOf("App resuming."));
            }
        }
    }
}
