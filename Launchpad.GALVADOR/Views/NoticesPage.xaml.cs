/*
 * Shows the newest locally stored notices PDF for the session user's operator code and checks a
 * web host for a later one to download. Appearing on screen loads the page, and a refresh only
 * re-runs the update check. In both cases Helpers finds the newest local file that matches the
 * operator's "_BN_" mask. LoadPdfViewer places that file in gridPdf, and CheckAndDownload asks
 * CheckIfLaterFile for the newest remote name, then TryDownload fetches it once the user agrees.
 * Messages replace the viewer in the same grid through DisplayMessage, so an empty grid means
 * nothing has been shown yet.
 */
namespace Launchpad.GALVADOR.Views
{
    using Launchpad.GALVADOR.Code;
    using Launchpad.GALVADOR.Popups;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Syncfusion.SfBusyIndicator.XForms;
    using Syncfusion.SfPdfViewer.XForms;
    using Syncfusion.XForms.PopupLayout;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class NoticesPage : ContentPage
    {
        /// <summary>
        /// Operator code whose notices were last loaded. It is static, so it survives new instances
        /// of the page, and OnAppearing compares it with the session user's code to decide whether
        /// to reload.
        /// </summary>
        private static string _currentCompanyCode = "";

        private Stream pdfStream;
        private SfPdfViewer pdfViewerControl;

        public NoticesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the newest local file that survives the cleanup. If one exists, it optionally
        /// checks the server for a later file; if none exists, it always asks the server.
        /// OnAppearing calls this without awaiting it.
        /// </summary>
        private async Task LoadContent(bool checkForUpdate = true)
        {
            SfPopupLayout busyPopup = BusyPopup.MakeBusyPopup(true, "Loading...", true, false, AnimationTypes.Cube);
            busyPopup.Show(false);
            gridPdf.Children.Clear();

            // Roles below User see only a prompt, and the return skips all file work.
            if (App.SessionUser.SiteRole < LIB.Models.UserRole.User) // User role
            {
                DisplayMessage("Log on to view");
                return;
            }

            this.Title = "Company Notices";

            // new directory = Operator / operatorcode
            string localRelativePath = Path.Combine("Operator", App.SessionUser.OperatorCode);
            // The relative path is what FileIO.FileExists and LoadPdfViewer take, while the full
            // path is what the Helpers directory scans use.
            string localFullPath = FileIO.GetFolderPath(Path.Combine("Operator", App.SessionUser.OperatorCode), "");

            // find the local current file and delete anything older if over 90 days
            string fileMask = App.SessionUser.OperatorCode + "_BN_*";

            await Helpers.DeleteOlderFile(localFullPath, fileMask, 91);

            // This name is both the file to show and the baseline that CheckIfLaterFile compares
            // with the server's latest name.
            string currentFileName = Helpers.GetLatestFile(localFullPath, fileMask, true);

            // load and, if requested, check whether a later file is available and offer to download it

            string msg = "";

            if (FileIO.FileExists(localRelativePath, currentFileName))
            {
                // A load error is kept in msg and shown only after any update check finishes, so
                // it replaces whatever the check put in the grid.
                msg = LoadPdfViewer(localRelativePath, currentFileName);

                if (checkForUpdate)    // false for Android
                {
                    await CheckAndDownload(currentFileName, false);
                }
            }
            else  // for new OS there will not be any file
            {
                // With no local file the check still runs, and TryDownload prompts using the "File
                // not found" title.
                await CheckAndDownload(currentFileName, noExistingFile: true);
            }

            // An empty msg leaves the grid as the load or the check left it.
            DisplayMessage(msg);
            busyPopup.IsOpen = false;

        }

        /// <summary>
        /// Reads folder/fileName into a stream and loads it into a new viewer that replaces the
        /// grid's contents. It returns the exception message if loading fails, which leaves the
        /// grid empty, or an empty string on success.
        /// </summary>
        private string LoadPdfViewer(string folder, string fileName)
        {
            gridPdf.Children.Clear();
            pdfStream = FileIO.ReadFileToStream(folder, fileName);
            pdfViewerControl = new SfPdfViewer();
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
            return "";
        }

        /// <summary>
        /// Replaces everything in gridPdf with a centred label and clears the title. Null or empty
        /// text does nothing, which lets callers pass LoadPdfViewer's result straight in.
        /// </summary>
        private void DisplayMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            this.Title = null;
            // create the label
            Label label = new Label();
            label.Text = msg;
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            label.VerticalOptions = LayoutOptions.Center;

            // display it
            gridPdf.Children.Clear();
            gridPdf.Children.Add(label);

        }

        /// <summary>
        /// Handles the three results of CheckIfLaterFile. True downloads and loads the newer file,
        /// false reports that the latest is loaded, and null stops because CheckIfLaterFile already
        /// showed an alert.
        /// </summary>
        private async Task CheckAndDownload(string currentFileName, bool noExistingFile)
        {
            string msg = "";
            // check whether current file is the latest version. if not download and load. otherwise just load
            bool? isLater;
            (isLater, currentFileName) = await CheckIfLaterFile(currentFileName);
            if (isLater == true) // later file no error
            {
                // ask user and a) download or b) use current file or c) cancel
                msg = await TryDownload(currentFileName, noExistingFile);
                // A non-empty msg means the user declined, the device is offline or the download
                // failed. Only an empty msg leads to loading the new file.
                if (!string.IsNullOrEmpty(msg))
                {
                    await DisplayAlert("Notice update", msg, "OK");
                }
                else
                {
                    this.Title = "Company Notices";
                    // The new file name comes from CheckIfLaterFile. If it fails to load, its
                    // error text replaces the viewer.
                    DisplayMessage(LoadPdfViewer(Path.Combine("Operator", App.SessionUser.OperatorCode), currentFileName));
                }
            }
            else if (isLater == false)
            {
                // show message
                await DisplayAlert("Notice update", "The latest file is loaded.", "OK");
            }
        }
        /// <summary>
        /// The caller treats an empty return as a successful download, so declining and being
        /// offline both return text instead.
        /// </summary>
        private async Task<string> TryDownload(string fileName, bool noExistingFile)
        {

            string msg;
            if (NetworkAccess.InternetConnected())
            {
                // noExistingFile changes only the wording of the prompt.
                string title = noExistingFile ? "File not found" : "Later file available";

                if (await DisplayAlert(title, "Download from server?", "Yes", "No"))
                {
                    // This progress label stays in the grid until a successful load replaces it.
                    DisplayMessage("Downloading...");

                    // this is the location of the remote archive
                    string remotePath = Path.Combine(new string[] { "Uploads",    // root folder of internet host
                                                                   "Operator",
                                                                   App.SessionUser.OperatorCode,
                                                                   fileName }); // this is name of the file to download

                    // call web service and also unzip and move to local app folder

                    Http http = new Http();
                    // Saves into the same local Operator/<code> folder that LoadPdfViewer reads
                    // from.
                    msg = await http.DownloadFileAsync(App.SessionUser, Path.Combine("Operator", App.SessionUser.OperatorCode), fileName, remotePath);

                }
                else
                {
                    msg = "File not found!";
                }
            }
            else
            {
                msg = "File not found. Try download when connected";

            }

            return msg;
        }

        // tells whether there is a later file, and gives the latest file name
        private async Task<(bool?, string)> CheckIfLaterFile(string currentFileName)
        {
            string remoteFolder = Path.Combine("Uploads", "Operator", App.SessionUser.OperatorCode);
            // Unlike the local mask, this remote mask is limited to .pdf names under the Uploads
            // root.
            string fileMask = Path.Combine(remoteFolder, App.SessionUser.OperatorCode + "_BN_*.pdf");
            Http http = new Http();

            var latestFileName = await http.GetLatestFileName(App.SessionUser, fileMask);

            // A non-empty http.Result marks a failed lookup. Returning null tells CheckAndDownload
            // to do nothing more.
            if (!string.IsNullOrEmpty(http.Result))
            {
                DisplayAlert("Notice update", "Couldn\'t check for later file. " + http.Result, "OK");
                return (null, currentFileName);

            }

            var fileNames = new List<string> { currentFileName, latestFileName };
            // Sorts in descending text order, so fileNames[0] is the greater name. Names compare
            // as text, for example X_BN_2.pdf ranks above X_BN_10.pdf.
            fileNames.Sort((x, y) => y.CompareTo(x));

            // A later file counts only when the names differ and the server's name sorts first. An
            // empty local name loses to any non-empty server name.
            if ((currentFileName != latestFileName) && (latestFileName == fileNames[0]))
            {
                currentFileName = latestFileName;
                FileIO.LogEvent("Later briefing file found, " + currentFileName);
                return (true, currentFileName);
            }

            string olderMsg = string.IsNullOrEmpty(currentFileName) ? " - none" : currentFileName;
            FileIO.LogEvent("Later briefing file not found, current " + olderMsg);
            return (false, currentFileName);
        }

        /// <summary>
        /// Reloads with an update check when the operator code has changed or the grid is empty.
        /// Otherwise, on Android, it reloads without a check each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // if user's company code has changed, load new data
            if (App.SessionUser.SiteRole >= LIB.Models.UserRole.User)
            {
                if (App.SessionUser.OperatorCode != _currentCompanyCode || gridPdf.Children.Count == 0)
                {
                    _currentCompanyCode = App.SessionUser.OperatorCode;
                    LoadContent(true);
                }
                else if (Device.RuntimePlatform == Device.Android)  // no update checks because already on new device
                {
                    LoadContent(false);
                }

                toolBarRefresh.IsEnabled = true;
            }
            else
            {
                DisplayMessage("Log on to view");
                toolBarRefresh.IsEnabled = false;
            }
        }

        /// <summary>
        /// Re-runs only the update check against the newest local file. The button stays disabled
        /// until that finishes, and an empty local name selects the "File not found" prompt.
        /// </summary>
        private async void toolBarRefresh_Clicked(object sender, System.EventArgs e)
        {
            toolBarRefresh.IsEnabled = false;

            string localFullPath = FileIO.GetFolderPath(Path.Combine("Operator", App.SessionUser.OperatorCode), "");

            // find the local current file
            string fileMask = App.SessionUser.OperatorCode + "_BN_*";
            string currentFileName = Helpers.GetLatestFile(localFullPath, fileMask, true);

            await CheckAndDownload(currentFileName, currentFileName == "");

            toolBarRefresh.IsEnabled = true;

        }

    }
}
