/*
 * Shows the current mission's Field Operations Manual PDF and offers a server download when the
 * local file is missing. OnAppearing asks LoadMission whether to clear, reload or keep the view,
 * then starts LoadContent without awaiting it. LoadContent checks the mission and the user's role,
 * downloads through TryDownload if needed, and then hands the file to LoadPdfViewer. Each outcome
 * replaces gridPdf's children with either the viewer or a centred message label from
 * DisplayMessage. The static mission reference survives across page instances.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// SyncFusion PDF viewer
using Syncfusion.SfPdfViewer.XForms;

// Launchpad
using Launchpad.GALVADOR.Code;


namespace Launchpad.GALVADOR.Views
{
#pragma warning disable CS4014

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FomPage : TabbedPage
    {
        Stream pdfStream;
        static SfPdfViewer pdfViewerControl;

        /// <summary>
        /// Static so it outlives page recreation; it is passed to LoadMission to decide whether to
        /// reload, and it is blanked when the outcome is 0.
        /// </summary>
        static string _currentMission;

        public FomPage()
        {
            InitializeComponent();
        }

        private async Task LoadContent() // called from OnAppearing
        {
            gridPdf.Children.Clear();

            // Stops when the mission id is zero or negative, or when the user's role ranks below
            // Coordinator.
            if (App.SessionSettings.MissionId <= 0 || App.SessionUser.SiteRole < LIB.Models.UserRole.Coordinator)
            {
                DisplayMessage("No active mission");

                return;
            }

            Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
            _currentMission = App.SessionSettings.MissionReference;
            string folder = App.SessionSettings.MissionFolder;
            // The file is named after its folder, so folder "M12" gives "M12.pdf".
            string fileName = folder + ".pdf";

            if (!FileIO.FileExists(folder, fileName))  // not there
            {
                // A null or empty message means the download succeeded; any other text replaces
                // the page content and loading stops.
                string msg = await TryDownload(fileName);
                if (!string.IsNullOrEmpty(msg))
                {
                    DisplayMessage(msg);
                    return;
                }
                // The title is set again because DisplayMessage("Downloading...") inside
                // TryDownload cleared it.
                Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
            }

            string result = LoadPdfViewer(folder, fileName);
            if (result != "")
            {
                DisplayMessage(result);
            }
        }

        private string LoadPdfViewer(string folder, string fileName)
        {
            gridPdf.Children.Clear();

            String sMsg = "";
            pdfStream = FileIO.ReadFileToStream(folder, fileName);

            // A new viewer is made on every call, overwriting the static field, so only the latest
            // viewer is kept.
            pdfViewerControl = new SfPdfViewer();
            if (pdfViewerControl != null)
            {
                try
                {
                    pdfViewerControl.LoadDocument(pdfStream);
                }
                catch (Exception ex)
                {
                    // On a load failure the grid stays empty and the exception text goes back to
                    // LoadContent to display.
                    return ex.Message;
                }
                pdfViewerControl.IsToolbarVisible = false;

                gridPdf.Children.Add(pdfViewerControl);
            }

            return sMsg;
        }

        private void DisplayMessage(string msg)
        {
            // Clearing Title means every message view drops the mission header.
            Title = null;
            gridPdf.Children.Clear();

            Label lblMsg = new Label
            {
                Text = msg,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            gridPdf.Children.Add(lblMsg);
        }

        private async Task<string> TryDownload(string fileName)
        {
            string sMsg;

            if (NetworkAccess.InternetConnected())
            {
                // The prompt appears only when online; when offline the method goes straight to
                // the reconnect message.
                bool answer = await DisplayAlert(
                    "Field Operations Manual file not found",
                    "Try download from server?",
                    "Yes", "No");

                if (answer)
                {
                    DisplayMessage("Downloading...");
                    Http http = new Http();
                    // The returned string is passed back unchanged, and LoadContent treats empty
                    // as success.
                    sMsg = await http.DownloadFileAsync(App.SessionUser, App.SessionSettings.MissionFolder, fileName);
                    // Removes the "Downloading..." label before the viewer is added.
                    gridPdf.Children.Clear();
                }
                else
                {
                    sMsg = "File not found";
                }
            }
            else
            {
                sMsg = "File not found. Try download when connected";
            }

            return sMsg;
        }

        protected override void OnAppearing() // runs quickly and returns, calls async
        {
            try
            {
                base.OnAppearing();

                // Outcome 0 clears the view, 1 always reloads, and any other value reloads only on
                // Android.
                int loadOutcome = LoadMission.ClearLoadOrContinue(_currentMission);
                if (loadOutcome == 0)
                {
                    _currentMission = "";
                    DisplayMessage("No selected mission to display");
                    return;
                }
                else if (loadOutcome == 1)
                {
                    // Started without awaiting, so OnAppearing returns at once; the catch below
                    // covers only the part that runs before LoadContent's first await.
                    LoadContent();
                    return;
                }
                else //loadOutcome == 2 assume selected
                {
                    if (Device.RuntimePlatform == Device.Android)
                        LoadContent();  // iOS does not need any update
                }
            }
            catch (Exception ex)
            {
                DisplayMessage(ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
#pragma warning restore CS4014
}
