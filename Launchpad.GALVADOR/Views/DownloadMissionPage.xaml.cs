/*
 * Downloads a mission's files into the session's mission folder and shows the progress of each
 * file on this page. When the page appears, StartDownload stores the mission id and issue number
 * in the session settings and saves the mission detail as mission.json. It then lists the files
 * named by the detail's properties, adds fixed NOTAM, weather and checklist entries, and binds one
 * grid row to each file's DownloadInfo. The files are fetched one at a time. Afterwards the
 * mission is marked active, the page closes if it is still on top, and a "MissionDownloaded"
 * message is sent.
 */
using Newtonsoft.Json;
using Launchpad.GALVADOR.Code;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadMissionPage : ContentPage
    {
        /// <summary>
        /// The caller's mission object, whose MissionStatus is set to active once every file has
        /// been tried.
        /// </summary>
        private readonly MissionExchange _mission;
        private MissionDetailExchange _missionDetail;
        /// <summary>
        /// False while StartDownload runs and true once every file has been tried;
        /// OnBackButtonPressed reads it to decide whether to warn the user.
        /// </summary>
        private bool downloadCompleted;

        public DownloadMissionPage(ref MissionExchange mission, MissionDetailExchange missionDetail)
        {
            this._missionDetail = missionDetail;
            this._mission = mission;
            InitializeComponent();
        }

        /// <summary>
        /// Holds the state of one grid row. Only Progress and ProgressColor raise PropertyChanged,
        /// so only they update their bound label; DisplayName and FileName are set once, when the
        /// object is created.
        /// </summary>
        public class DownloadInfo : System.ComponentModel.INotifyPropertyChanged
        {
            public string DisplayName { get; set; }
            public string FileName { get; set; }

            private string _progress;
            public string Progress
            { get { return _progress; } set { _progress = value; OnPropertyChanged("Progress"); } }

            private Xamarin.Forms.Color _progressColor;
            public Xamarin.Forms.Color ProgressColor
            { get { return _progressColor; } set { _progressColor = value; OnPropertyChanged("ProgressColor"); } }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private async System.Threading.Tasks.Task StartDownload()
        {
            this.downloadCompleted = false;
            this.labelMessage.Text = "Navigating away from this page while downloading may cause unexpected results when viewing the mission.";
            labelProgress.Text = "Fetching mission information...";
            labelProgress.Text = "Downloading mission files...";

            App.SessionSettings.MissionId = _missionDetail.IdMission;
            App.SessionSettings.IssueNumber = _missionDetail.IssueNumber;


            // The NOTAM and weather file names below are built from the session values set just
            // above; for example, MissionId 12 and IssueNumber 3 give "_12_3.pdf", so the weather
            // file becomes "SAWS_12_3.pdf".
            var uploadMatch = "_" + App.SessionSettings.MissionId.ToString() + "_" + App.SessionSettings.IssueNumber.ToString() + ".pdf";
            FileIO.CreateFolder(App.SessionSettings.MissionFolder);

            var jdata = JsonConvert.SerializeObject(_missionDetail);
            FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, "mission.json", jdata);

            List<DownloadInfo> fileList = new List<DownloadInfo>();
            fileList.Add(new DownloadInfo { FileName = this._missionDetail.FileNameFOM, DisplayName = "Field Operations Manual", Progress = "queued", ProgressColor = Color.DimGray });
            var props = typeof(MissionDetailExchange).GetProperties();
            // These names are excluded because the manual, NOTAMs and weather are added
            // explicitly. Contains matches substrings of this text, so any lowercased property
            // name found inside it is also skipped.
            string ignore = "filenotams fileweather filenamefom";
            foreach (var p in props)
            {
                var pCheck = p.Name.ToLower();
                // A property is taken only if its name starts with "file" and its value is
                // non-null with non-empty text.
                if (pCheck.StartsWith("file") && !ignore.Contains(pCheck) && p.GetValue(_missionDetail) != null && !string.IsNullOrEmpty(p.GetValue(_missionDetail).ToString()))
                {
                    var displayName = p.Name.Replace("File", "");
                    // Turns the property name into a label, for example "FileFlightPlan" becomes
                    // "FlightPlan", then " Flight Plan", then "Flight Plan".
                    displayName = Regex.Replace(displayName, "[A-Z]", " $0").Trim();
                    fileList.Add(new DownloadInfo() { FileName = p.GetValue(_missionDetail).ToString(), DisplayName = displayName, Progress = "queued", ProgressColor = Color.DimGray });
                }
            }

            fileList.Add(new DownloadInfo { FileName = "ATNS" + uploadMatch, DisplayName = "NOTAMs", Progress = "queued", ProgressColor = Color.DimGray });
            fileList.Add(new DownloadInfo { FileName = "SAWS" + uploadMatch, DisplayName = "Weather", Progress = "queued", ProgressColor = Color.DimGray });
            // This server path uses backslashes; the checklist branch below keeps only the part
            // after the last backslash as the local file name.
            fileList.Add(new DownloadInfo { FileName = "Uploads\\Operator\\" + App.SessionUser.OperatorCode + "_checklist.json", DisplayName = "Checklist", Progress = "queued", ProgressColor = Color.DimGray });


            int count = fileList.Count;
            // Gives two columns, a stretching name column and a fixed 70-unit status column, with
            // one row per file built below.
            this.gridProgress.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            this.gridProgress.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            for (int i = 0; i < count; i++)
            {
                gridProgress.RowDefinitions.Add(new RowDefinition());
                var labelName = new Label() { Text = fileList[i].DisplayName };

                var labelFileProgress = new Label { BindingContext = fileList[i] };
                labelFileProgress.SetBinding(Label.TextProperty, "Progress");
                labelFileProgress.SetBinding(Label.TextColorProperty, "ProgressColor");

                Grid.SetRow(labelName, i);
                Grid.SetColumn(labelName, 0);
                Grid.SetRow(labelFileProgress, i);
                Grid.SetColumn(labelFileProgress, 1);
                gridProgress.Children.Add(labelName);
                gridProgress.Children.Add(labelFileProgress);
            }

            bool hasError = false;
            // Each download is awaited before the next one starts, so only one row shows "busy..."
            // at a time.
            foreach (var file in fileList)
            {
                file.Progress = "busy...";
                file.ProgressColor = (Color)Application.Current.Resources["AccentTextColor"];
                Http httpFile = new Http();
                // An empty string means success; any other text counts as an error for this file.
                var msg = await httpFile.DownloadFileAsync(App.SessionUser, App.SessionSettings.MissionFolder, file.FileName);
                if (file.DisplayName == "Checklist")
                {
                    // The checklist is also fetched through this separate call and written only
                    // when the result is non-empty, for example as "ABC_checklist.json". The row's
                    // outcome still depends only on msg from the download above.
                    var json = await httpFile.DownloadChecklists(App.SessionUser, App.SessionSettings.MissionId);
                    if (json != null && !string.IsNullOrEmpty(json))
                    {
                        var fName = file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1);
                        FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, fName, json);
                    }
                }
                
                file.Progress = (msg == "") ? "done." : "error.";
                var resource = (msg == "") ? "AllGoodTextColor" : "DangerTextColor";
                file.ProgressColor = (Color)Application.Current.Resources[resource];
                if (msg != "")
                {
                    hasError = true;
                }
            }
            // Set before the closing pause, so a back press during those two seconds is swallowed
            // without showing the warning dialog.
            downloadCompleted = true;
            MainThread.BeginInvokeOnMainThread(
                ()=> {
                    labelProgress.Text = "Files downloaded. Closing page...";
                    var err = (hasError == true) ? " with errors" : "";
                    labelOutcome.Text = "Completed" + err + ". Closing page...";
                    labelOutcome.TextColor = (hasError == true) ? (Color)Application.Current.Resources["WarningTextColor"] : (Color)Application.Current.Resources["AccentTextColor"];
                }
                );
            // Leaves the outcome message on screen for two seconds before the page closes.
            await TaskDelay(2000);

            this._mission.MissionStatus = (int)MissionState.Active;

            if (Navigation.NavigationStack.LastOrDefault() == this) // the user may have left the page while it downloaded
                await Navigation.PopAsync();

            // Sent whether or not this page was popped, so listeners learn of the finished
            // download even if the user has already left.
            MessagingCenter.Send<DownloadMissionPage>(this, "MissionDownloaded");
        }

        async System.Threading.Tasks.Task TaskDelay(int delayMillisecs)
        {
            await System.Threading.Tasks.Task.Delay(delayMillisecs);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so OnAppearing returns at once and each appearance of the page starts a
            // new download run.
            StartDownload();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Once downloading is complete, returning true cancels the default back navigation.
            if (this.downloadCompleted == true) 
            { 
                return true;
            }

            // While files are still downloading, the user is asked to confirm. "Cancel" pops the
            // page while StartDownload keeps running, and "Continue" stays on the page. Returning
            // true always stops the default back navigation.
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool result = await this.DisplayAlert("Busy downloading", "Viewing the mission may cause unexpected results if downloading is not completed. Downloading will contunue in the background.", "Continue", "Cancel");
                if (!result)
                    await Navigation.PopAsync();
            });
            return true;
        }
    }
}
