/*
 * Sets up the app: it registers the Syncfusion license and MockDataStore, shows AppShell as the
 * main page, and holds session state in static fields. Each lifecycle override attaches a handler
 * to its event and raises it; the handler detaches itself and logs the change through
 * FileIO.LogEvent.
 */
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using Launchpad.GALVADOR.Models;
using Launchpad.GALVADOR.Services;
using Launchpad.LIB.Models;
using Launchpad.GALVADOR.Code;

namespace Launchpad.GALVADOR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Starts with UserRole.None until other code assigns a user.
        /// </summary>
        public static UserModel SessionUser = new UserModel() { SiteRole = UserRole.None };
        public static MissionSettings SessionSettings = new MissionSettings();
        public static Stream pdfStreamFOM;

        /// <summary>
        /// The empty delegate keeps the event non-null even with no subscribers.
        /// </summary>
        event System.EventHandler Starting = delegate { };
        event System.EventHandler Sleeping = delegate { };
        event System.EventHandler Resuming = delegate { };

        public App()
        {
            InitializeComponent();

            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            DependencyService.Register<MockDataStore>();
            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            // Subscribing just before raising, with the handler unsubscribing itself, makes each
            // OnStart log once rather than once per earlier call.
            Starting += onStarting;
            Starting?.Invoke(this, new System.EventArgs());
        }

        protected override void OnSleep()
        {
            Sleeping += onSleeping;
            Sleeping?.Invoke(this, new System.EventArgs());
        }

        protected override void OnResume()
        {
            Resuming += onResuming;
            Resuming?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// As async void, the log write is not awaited by OnStart, so startup goes on while it
        /// runs.
        /// </summary>
        async void onStarting(object sender, System.EventArgs args)
        {
            Starting -= onStarting;

            await FileIO.LogEvent("App starting.");
        }

        async void onSleeping(object sender, System.EventArgs args)
        {
            Sleeping -= onSleeping;

            await FileIO.LogEvent("App going to sleep.");
        }

        async void onResuming(object sender, System.EventArgs args)
        {
            Resuming -= onResuming;

            await FileIO.LogEvent("App resuming.");
        }
    }
}
