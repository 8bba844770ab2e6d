/*
 * A login page that signs the user in online through Http when the internet is reachable, and
 * otherwise checks the entry fields against the last user saved in lastUser.json. The constructor
 * loads that saved user and prefills the fields. Each online login rewrites the file. The password
 * in it is either kept as typed (remember me) or replaced by a salted PBKDF2 string from
 * HashPassword, then passed through Base64Converter. The remember-me flag is saved to Preferences
 * after every attempt and read back when the page is built.
 */
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfBusyIndicator.XForms;
using Launchpad.LIB.Models;
using Newtonsoft.Json;
using Launchpad.GALVADOR.Popups;
using Launchpad.GALVADOR.Code;

using System;
using System.Security.Cryptography;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Raises OnPropertyChanged so bindings on the page see the change when the constructor
        /// loads the saved flag.
        /// </summary>
        public bool rememberMe
        {
            set
            {
                _rememberMe = value;
                OnPropertyChanged("rememberMe");
            }
            get
            {
                return _rememberMe;
            }
        }

        private bool _rememberMe = false;

        private UserModel user;

        // Without remember me only a salted hash of the password is kept, for the off-line check
        private const string HashMark = "PBKDF2:";


        public HomePage()
        {
            InitializeComponent();
            labelVersion.Text = "v" + VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";

            rememberMe = Preferences.Get("rememberMe", false);

            if (FileIO.FileExists("", "lastUser.json"))
            {
                string json = FileIO.ReadFileToText("", "lastUser.json");
                user = JsonConvert.DeserializeObject<UserModel>(json);

                if (user != null)
                {
                    // Undoes the Base64Converter.ToBase64 applied when the file was written, so
                    // Password holds either a plain password or a HashMark-prefixed hash string.
                    user.Password = Base64Converter.ToString(user.Password);
                    entryUserName.Text = user.Email;
                    // A stored hash never goes into the password box. Only a plain password, saved
                    // while remember me was on, prefills it.
                    entryPassword.Text = rememberMe == true && !user.Password.StartsWith(HashMark) ? user.Password : "";
                }

            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A session user only counts as logged in with an IdPersonnel above zero.
            bool loggedIn = App.SessionUser != null && App.SessionUser.IdPersonnel > 0;

            buttonLogin.IsEnabled = !loggedIn;
            entryPassword.IsEnabled = !loggedIn;
            entryUserName.IsEnabled = !loggedIn;
            checkBoxRememberMe.IsEnabled = !loggedIn;

            labelActionMessage.Text = loggedIn ? "Logged in" : "Log in to continue...";

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void buttonLogin_Clicked(object sender, EventArgs e)
        {
            string json = "";
            string message = "";
            buttonLogin.IsEnabled = false;
            labelLoginMessage.Text = "";

            if (Code.NetworkAccess.InternetConnected())
            {
                SfPopupLayout popupBusy = BusyPopup.MakeBusyPopup(true, "Authenticating...", true, false);
                popupBusy.Show();

                Http http = new Http();
                App.SessionUser = await http.AuthenticateUser(entryUserName.Text, entryPassword.Text);
                message = http.Result;

                popupBusy.IsOpen = false;

                // With remember me off, a new 16-byte salt is drawn on each online login, so the
                // saved string differs every time. The salt travels inside that string, so
                // PasswordMatches can rebuild the hash.
                App.SessionUser.Password = Base64Converter.ToBase64(rememberMe ? App.SessionUser.Password : HashPassword(App.SessionUser.Password, RandomNumberGenerator.GetBytes(16)));
                json = JsonConvert.SerializeObject(App.SessionUser);
                FileIO.WriteTextToFile("", "lastUser.json", json, true);
            }
            else
            {
                // local checks only no drama

                if (user != null && entryUserName.Text == user.Email && PasswordMatches(entryPassword.Text, user.Password))
                {
                    // The off-line session user is the cached object from the file.
                    App.SessionUser = user;
                    FileIO.LogEvent(App.SessionUser.Email + " logged in off-line");
                }
                else
                {
                    message = "No internet connection. Credentials do not match last login";
                    FileIO.LogEvent(entryUserName.Text + " failed off-line log in");
                }

            }

            // Runs after both online and off-line attempts, so the typed password is cleared
            // whenever remember me is off.
            if (rememberMe == false)
            {
                entryPassword.Text = "";
            }

            Preferences.Set("rememberMe", rememberMe);
            buttonLogin.IsEnabled = true;

            // Only these four roles open MissionsPage. A null session user or any other role shows
            // the collected message, or the fallback text when it is empty.
            switch (App.SessionUser?.SiteRole)
            {
                case UserRole.Coordinator:
                case UserRole.Administrator:
                case UserRole.Crew:
                case UserRole.SystemAdmin:
                    Shell.Current.GoToAsync("///MissionsPage");
                    FileIO.LogEvent(App.SessionUser.Email + " logged in online");
                    break;
                default:
                    labelLoginMessage.Text = message == "" ? "Unable to authenticate user" : message;
                    FileIO.LogEvent(entryUserName.Text + " failed online log in");
                    break;

            }
        }

        private static string HashPassword(string password, byte[] salt)
        {
            // Produces "PBKDF2:<salt>:<key>", with both parts in Base64. The key is 32 bytes of
            // PBKDF2-SHA256 over 100000 iterations, and a null password is hashed as empty.
            return HashMark + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 100000, HashAlgorithmName.SHA256, 32));
        }

        private static bool PasswordMatches(string password, string stored)
        {
            // Split(':') on a hash string gives ["PBKDF2", salt, key]. Index 1 is the salt, so
            // hashing the typed password with it and comparing whole strings checks the match. A
            // stored value without the mark is compared as plain text.
            return stored.StartsWith(HashMark) ? stored == HashPassword(password, Convert.FromBase64String(stored.Split(':')[1])) : password == stored;
        }
    }
}
