using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Launchpad.GALVADOR.Code;
using Launchpad.GALVADOR.Popups;
using Launchpad.GALVADOR.ViewModels;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launchpad.GALVADOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherPage : TabbedPage
    {
        /// <summary>
        /// Holds the stream read for the current PDF; it is replaced on each LoadPdfViewer call.
        /// </summary>
        private Stream pdfStream;
        private SfPdfViewer pdfViewerControl;
        /// <summary>
        /// Static, so it is shared by every instance of the page and passed to
        /// LoadMission.ClearLoadOrContinue. It is set to the mission reference only after a PDF
        /// loads without error, and reset to "" when no mission is selected.
        /// </summary>
        private static string _currentMission;

        public KpiForecastViewModel KpiVM { get; set; }

        public WeatherViewModel WeatherVM { get; set; }

        public WeatherPage()
        {
            InitializeComponent();
        }

        private async Task LoadContent()
        {
            SfPopupLayout busyPopup = BusyPopup.MakeBusyPopup(true, "Loading...", true, false, AnimationTypes.CircularMaterial);
            busyPopup.Show(false);
            gridPdf.Children.Clear();
            // A mission id of zero or less, or a site role below Coordinator in the UserRole
            // ordering, stops loading with a message.
            if (App.SessionSettings.MissionId <= 0 || App.SessionUser.SiteRole < UserRole.Coordinator)
            {
                busyPopup.IsOpen = false;
                DisplayMessage("No active mission");
                return;
            }
            Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
            string folder = App.SessionSettings.MissionFolder;
            // The PDF name comes from the folder string with "FOM" replaced by "SAWS", so a folder
            // "FOM12" gives "SAWS12.pdf".
            string fileName = folder.Replace("FOM", "SAWS") + ".pdf";
            string result;
            if (!FileIO.FileExists(folder, fileName))
            {
                // A non-empty result from TryDownload is error text to show; an empty one means
                // the download is taken as done.
                result = await TryDownload(fileName);
                if (!string.IsNullOrEmpty(result))
                {
                    busyPopup.IsOpen = false;
                    DisplayMessage(result);
                    return;
                }
                // TryDownload called DisplayMessage("Downloading..."), which nulled Title and
                // swapped the grids, so both are restored here before the viewer loads.
                Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
                gridActWxMsg.IsVisible = false;
                gridActWx.IsVisible = true;
            }
            result = LoadPdfViewer(folder, fileName);
            if (!string.IsNullOrEmpty(result))
            {
                DisplayMessage(result);
            }
            else
            {
                // Recorded only on success, so a failed load is not remembered as the current
                // mission.
                _currentMission = App.SessionSettings.MissionReference;
            }
            busyPopup.IsOpen = false;
        }

        /// <summary>
        /// Returns "" when the document loads, or the exception message when LoadDocument throws. A
        /// new viewer is created on every call, with its toolbar hidden, and it is added to gridPdf
        /// only after the load succeeds.
        /// </summary>
        private string LoadPdfViewer(string folder, string fileName)
        {
            gridPdf.Children.Clear();
            string result = "";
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
            return result;
        }

        private void DisplayMessage(string msg)
        {
            // Clearing Title hides the mission and issue text while a message is shown.
            Title = null;
            Label label = new Label
            {
                Text = msg,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            gridPdf.Children.Clear();
            gridPdf.Children.Add(label);
            // Hides the actual-weather grid and shows the same label in gridActWxMsg.
            gridActWx.IsVisible = false;
            gridActWxMsg.IsVisible = true;
            gridActWxMsg.Children.Clear();
            gridActWxMsg.Children.Add(label);
        }

        /// <summary>
        /// Without a connection it returns a message without prompting the user. If the user
        /// declines, it returns "File not found". Otherwise it returns the download result and
        /// clears the "Downloading..." label from gridPdf.
        /// </summary>
        private async Task<string> TryDownload(string fileName)
        {
            string result;
            if (NetworkAccess.InternetConnected())
            {
                if (await DisplayAlert("Weather file not found", "Try download from server?", "Yes", "No"))
                {
                    DisplayMessage("Downloading...");
                    Http http = new Http();
                    result = await http.DownloadFileAsync(App.SessionUser, App.SessionSettings.MissionFolder, fileName);
                    gridPdf.Children.Clear();
                }
                else
                {
                    result = "File not found";
                }
            }
            else
            {
                result = "File not found. Try download when connected";
            }
            return result;
        }

        /// <summary>
        /// Reads the history list from listWxVm.json, starting an empty list when the read returns
        /// null. It also reads mission.json for the mission id and reference coordinates, then
        /// fetches KPI forecasts and weather from the server.
        /// </summary>
        private async Task GetWeatherData()
        {
            string wxListFileName = "listWxVm.json";
            List<WeatherViewModel> listWxVMs = new List<WeatherViewModel>();
            string listJson = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, wxListFileName);
            if (listJson != null)
            {
                listWxVMs = JsonConvert.DeserializeObject<List<WeatherViewModel>>(listJson);
            }
            string missionJson = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, "mission.json");
            MissionDetailExchange mission = JsonConvert.DeserializeObject<MissionDetailExchange>(missionJson);
            Http http = new Http();
            List<KpiForecast> kpis = await http.FetchKpi(App.SessionUser, mission.IdMission);
            WeatherModel wxd = await http.FetchWeather(App.SessionUser, mission.RefLatitude, mission.RefLongitude);
            // The view models are replaced when none yet holds weather, or when the fetched
            // SourceTime is newer than the shown one.
            if (WeatherVM?.Weather == null || wxd.SourceTime > WeatherVM.SourceTime)
            {
                WeatherVM = new WeatherViewModel();
                KpiVM = new KpiForecastViewModel(null, null);
                // Defaults to the current time, but is replaced by the weather's SourceTime when
                // there is one. That way the wx and kp files from one fetch share the same seconds
                // suffix.
                string timestamp = Helpers.ToUnixTimestamp(DateTime.UtcNow).ToString();
                // A SourceTime of DateTime.MinValue is treated as no weather returned.
                if (wxd.SourceTime > DateTime.MinValue)
                {
                    WeatherVM = new WeatherViewModel { Weather = wxd };
                    timestamp = Helpers.ToUnixTimestamp(wxd.SourceTime).ToString();
                    string wxFileName = "wx" + timestamp;
                    FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, wxFileName, JsonConvert.SerializeObject(wxd), true);
                }
                if (kpis.Count > 0)
                {
                    KpiVM = new KpiForecastViewModel(mission.MissionStart, kpis);
                    string kpFileName = "kp" + timestamp;
                    FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, kpFileName, JsonConvert.SerializeObject(kpis), true);
                }
                if (wxd.SourceTime > DateTime.MinValue & kpis.Count > 0)
                {
                    // Takes the first forecast whose From..Until interval contains the source
                    // time; Until is exclusive. Its Value is truncated to int, so 3.7 becomes 3,
                    // and the index is 0 when none matches.
                    KpiForecast current = kpis.Find(ki => ki.From <= wxd.SourceTime & ki.Until > wxd.SourceTime);
                    wxd.KpIndex = current != null ? (int)current.Value : 0;
                }
                KpiVM.Sunrise = WeatherVM.Sunrise;
                KpiVM.Sunset = WeatherVM.Sunset;
                if (WeatherVM.Weather != null)
                {
                    gridActual.BindingContext = WeatherVM;
                }
                if (KpiVM != null)
                {
                    BindingContext = KpiVM;
                }
                // The new view model is appended, and the whole history file is rewritten.
                listWxVMs.Add(WeatherVM);
                FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, wxListFileName, JsonConvert.SerializeObject(listWxVMs), true);
            }
            else if (wxd.SourceTime == DateTime.MinValue & kpis.Count == 0)
            {
                // The alert appears only when both the weather fetch and the KPI fetch come back
                // empty. Otherwise, weather that is not newer leaves the page unchanged without
                // notice.
                await DisplayAlert("Update failed", "The the mission may be locked or the services unavailable.", "OK");
            }
        }

        /// <summary>
        /// Uses cached snapshots only when both wx* and kp* files exist. Here the KPI view model
        /// starts from the current UTC time, not the mission start.
        /// </summary>
        private void LoadWeatherData()
        {
            gridActWx.IsVisible = true;
            List<string> wxFiles = FileIO.ListFiles(App.SessionSettings.MissionFolder, "wx*");
            List<string> kpFiles = FileIO.ListFiles(App.SessionSettings.MissionFolder, "kp*");
            if (wxFiles.Count > 0 && kpFiles.Count > 0)
            {
                // Names are "wx" plus Unix seconds compared as text, so with equal digit counts
                // the last name is the latest snapshot.
                wxFiles.Sort((x, y) => string.Compare(x, y));
                string wxJson = FileIO.ReadFileToText(Path.Combine(App.SessionSettings.MissionFolder, wxFiles[wxFiles.Count - 1]));
                WeatherModel wxd = JsonConvert.DeserializeObject<WeatherModel>(wxJson);
                WeatherVM = new WeatherViewModel { Weather = wxd };
                kpFiles.Sort((x, y) => string.Compare(x, y));
                List<KpiForecast> kpis = JsonConvert.DeserializeObject<List<KpiForecast>>(FileIO.ReadFileToText(Path.Combine(App.SessionSettings.MissionFolder, kpFiles[kpFiles.Count - 1])));
                KpiVM = new KpiForecastViewModel(DateTime.UtcNow, kpis);
                KpiVM.Sunrise = WeatherVM.Sunrise;
                KpiVM.Sunset = WeatherVM.Sunset;
                if (kpis.Count > 0)
                {
                    KpiForecast current = kpis.Find(ki => ki.From <= wxd.SourceTime & ki.Until > wxd.SourceTime);
                    wxd.KpIndex = current != null ? (int)current.Value : 0;
                }
                gridActual.BindingContext = WeatherVM;
                BindingContext = KpiVM;
                return;
            }
            // Not awaited, so the page returns while the server fetch continues.
            GetWeatherData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            gridActWxMsg.IsVisible = false;
            gridActWx.IsVisible = true;
            // A result of 0 shows a message, 1 reloads the PDF, and any other value reloads it
            // only on Android.
            int loadState = LoadMission.ClearLoadOrContinue(_currentMission);
            if (loadState == 0)
            {
                _currentMission = "";
                DisplayMessage("No selected mission to display");
                return;
            }
            if (loadState == 1)
            {
                // LoadContent is not awaited, so the weather checks below run while it is still
                // loading.
                LoadContent();
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                LoadContent();
            }
            // Uses the non-short-circuit "|", so weather loads if either the actual grid or the
            // KPI gauge lacks a binding context.
            if (gridActual.BindingContext == null | sfgaugeKpi.BindingContext == null)
            {
                LoadWeatherData();
            }
            if (KpiVM != null)
            {
                // Refreshes the clock used by the KPI view model on each appearance.
                KpiVM.CurrentUTC = DateTime.UtcNow;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The busy popup stays open until the server fetch and any file writes finish.
        /// </summary>
        private async void butUpdate_Clicked(object sender, EventArgs e)
        {
            SfPopupLayout busyPopup = BusyPopup.MakeBusyPopup(true, "Loading...", true, false, AnimationTypes.CircularMaterial);
            busyPopup.Show(false);
            await GetWeatherData();
            busyPopup.IsOpen = false;
        }
    }
}
