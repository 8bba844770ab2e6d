/*
 * Drives the whole app through AppSession to check start-up and login: the app opens on the home
 * page with its resources and log, a pilot's login reaches the missions page and saves the last
 * user, and refused logins stay home with a message. Each test disposes its session when done.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Launchpad.GALVADOR;
using Launchpad.GALVADOR.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Launchpad.Tests
{
    public class LoginTests
    {
        [Fact]
        public void StartShowsTheLoginPageWithTheAppResources()
        {
            using (var s = new AppSession())
            {
                Assert.IsType<AppShell>(Application.Current.MainPage);
                Assert.IsType<HomePage>(s.Page);
                Assert.True(Application.Current.Resources.ContainsKey("AccentTextColor"));
                Assert.Contains("App starting.", s.Log("app.log"));
            }
        }

        [Fact]
        public void PilotLogsInOnlineAndGoesToMissions()
        {
            using (var s = new AppSession())
            {
                s.Login();
                Assert.IsType<MissionsPage>(s.Page);
                Assert.Equal(11, App.SessionUser.IdPersonnel);
                // The last user is saved as JSON in the documents folder, with the email in plain
                // text.
                var saved = JObject.Parse(File.ReadAllText(Path.Combine(s.Documents, "lastUser.json")));
                Assert.Equal("pilot@lpx.test", (string)saved["Email"]);
                Assert.NotEqual("pilot123", (string)saved["Password"]);
                // without remember me only a salted hash is kept, not the password under its Base64
                var kept = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(Convert.FromBase64String((string)saved["Password"]))));
                Assert.StartsWith("PBKDF2:", kept);
                Assert.DoesNotContain("pilot123", kept);
            }
        }

        /// <summary>
        /// A wrong password and a second account are both refused with the same message.
        /// </summary>
        [Theory]
        [InlineData("pilot@lpx.test", "wrong")]
        [InlineData("user@lpx.test", "user123")]
        public void RefusedLoginStaysHome(string email, string password)
        {
            using (var s = new AppSession())
            {
                s.Login(email, password);
                Assert.IsType<HomePage>(s.Page);
                Assert.Equal("Unable to authenticate user", s.Get<Label>("labelLoginMessage").Text);
            }
        }
    

    }
}
