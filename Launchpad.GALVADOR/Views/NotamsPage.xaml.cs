using Launchpad.GALVADOR.Code;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SyncFusion_PdfViewer = Syncfusion.SfPdfViewer.XForms;


namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotamsPage : ContentPage
    {
        Stream pdfStream;
        SyncFusion_PdfViewer.SfPdfViewer pdfViewerControl;
        /// <summary>
        /// Static, so it is shared by every instance of this page. It holds the MissionReference of
        /// the last PDF that loaded and is passed to ClearLoadOrContinue.
        /// </summary>
        private static string _currentMission;

        public NotamsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs an active mission and at least the Coordinator role. Otherwise only a message is
        /// shown.
        /// </summary>
        async Task LoadContent()
        {
            gridPdf.Children.Clear();

            if ((App.SessionSettings.MissionId <= 0) ||
                    (App.SessionUser.SiteRole < LIB.Models.UserRole.Coordinator))
            {
                DisplayMessage("No active mission");
                return;
            }

            Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;

            string missionFolder = App.SessionSettings.MissionFolder;
            // Every "FOM" in the folder name becomes "ATNS", e.g. "FOM_42_3" gives
            // "ATNS_42_3.pdf", which is looked up inside that mission folder.
            string fileName = missionFolder.Replace("FOM", "ATNS") + ".pdf";

            string errorMsg;

            // check if file exists
            if (!FileIO.FileExists(missionFolder, fileName))
            {
                errorMsg = await TryDownload(fileName);

                // Any text returned by TryDownload is shown in place of the PDF.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    DisplayMessage(errorMsg);
                    return;
                }
                // Set again because DisplayMessage("Downloading...") inside TryDownload cleared
                // the title.
                Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
            }

            // load pdf view
            errorMsg = LoadPdfViewer(missionFolder, fileName);

            if (!string.IsNullOrEmpty(errorMsg))
            {
                DisplayMessage(errorMsg);
            }
            else
            {
                // Recorded only after the PDF loads, so a failed load leaves the previous
                // reference in place.
                _currentMission = App.SessionSettings.MissionReference;
            }
        }

        /// <summary>
        /// Returns "" on success or the exception message on failure. A new viewer is created for
        /// each call, and the viewer is only added to the grid when LoadDocument succeeds.
        /// </summary>
        string LoadPdfViewer(string missionFolder, string fileName)
        {
            gridPdf.Children.Clear();

            string errorMessage = "";

            pdfStream = FileIO.ReadFileToStream(missionFolder, fileName);

            pdfViewerControl = new SyncFusion_PdfViewer.SfPdfViewer();

            if (pdfViewerControl != null)
            {
                try
                {
                    pdfViewerControl.LoadDocument(pdfStream);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                pdfViewerControl.IsToolbarVisible = false;

                gridPdf.Children.Add(pdfViewerControl);
            }

            return errorMessage;
        }

        void DisplayMessage(string msg)
        {
            Title = null;
            gridPdf.Children.Clear();

            Label labelMessage = new Label
            {
                Text = msg,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            gridPdf.Children.Add(labelMessage);
        }

        /// <summary>
        /// Asks before downloading. A declined download or a missing connection returns a fixed
        /// message. Otherwise the text returned by DownloadFileAsync is passed back.
        /// </summary>
        async Task<string> TryDownload(string fileName)
        {
            string errorMessage;

            if (NetworkAccess.InternetConnected())
            {
                bool okay = await DisplayAlert(
                    "NOTAM file not found",
                    "Try download from server?",
                    "Yes", "No");

                if (okay)
                {
                    DisplayMessage("Downloading...");

                    Http http = new Http();
                    errorMessage = await http.DownloadFileAsync(
                        App.SessionUser,
                        App.SessionSettings.MissionFolder,
                        fileName);

                    // Removes the "Downloading..." label.
                    gridPdf.Children.Clear();
                }
                else
                {
                    errorMessage = "File not found";
                }
            }
            else
            {
                errorMessage = "File not found. Try download when connected";
            }

            return errorMessage;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // 0 clears the recorded mission and shows a message, and 1 reloads. Any other outcome
            // reloads only on Android. LoadContent is not awaited.
            int loadOutcome = LoadMission.ClearLoadOrContinue(_currentMission);
            if (loadOutcome == 0)
            {
                _currentMission = "";
                DisplayMessage("No selected mission to display");
                return;
            }
            else if (loadOutcome == 1)
            {
                LoadContent();
                return;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                LoadContent();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
