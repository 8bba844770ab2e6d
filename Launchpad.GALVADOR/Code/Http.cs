/*
 * Client side of a JSON web API over HTTP. Most methods store a request-specific payload in
 * user.Tag, serialize the whole UserModel as the POST body to an api/v1 route, and deserialize the
 * reply. EnsureSuccessStatusCode turns a non-success status into an exception. That exception is
 * caught, and its message goes into Result while the caller gets a default value. Several methods
 * first ask NetworkAccess for connectivity and copy its StatusMessage when offline. Every call
 * clears Result first, so read it after awaiting one call and before starting the next on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Launchpad.GALVADOR.Models;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using Newtonsoft.Json;

namespace Launchpad.GALVADOR.Code
{
    /// <summary>
    /// Holds one HttpClient per instance, configured once in the constructor and reused by every
    /// request method.
    /// </summary>
    public class Http
    {
        /// <summary>
        /// Error text from the most recent call. It is empty on success and is overwritten at the
        /// start of each call.
        /// </summary>
        private string _result;
        public string Result { get { return _result; } }
        /// <summary>
        /// Created with the object. Its Timeout and BaseAddress are set in the constructor before
        /// any request is sent, which HttpClient requires.
        /// </summary>
        private HttpClient client = new HttpClient();

        /// <summary>
        /// With no arguments the timeout is 40 seconds, and the base address comes from the
        /// "ApiBaseAddress" preference or its built-in default. Passing timeOutSeconds 10 gives a
        /// 10 second timeout. Relative routes such as "api/v1/Authenticate" resolve against the
        /// base address, so it should end in "/", or its last path segment is replaced.
        /// </summary>
        public Http(Uri baseAddress = null, int? timeOutSeconds = null)
        {
            //set the timeout. Default is 100 seconds. The server may be down and we cannot wait that long
            client.Timeout = new TimeSpan(0, 0, timeOutSeconds ?? 40);
            // Read once per instance. Changing the preference later affects only Http objects
            // created afterwards.
            client.BaseAddress = baseAddress ?? new Uri(Xamarin.Essentials.Preferences.Get("ApiBaseAddress", "https://api.example/"));
        }

        /// <summary>
        /// Querries web server for authenticating logon details
        /// </summary>
        /// <param name="username">
        /// Operator username</param>
        /// <param name="password">
        /// Operator password</param>
        public async Task<UserModel> AuthenticateUser(string username, string password)
        {
            _result = "";
            // The request carries only the credentials. On success this local object is replaced
            // by the server's UserModel.
            var user = new UserModel
            {
                Email = username,
                Password = password
            };

            try
            {

                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/Authenticate", content);
                // The exception thrown here has a message with the status code and reason phrase,
                // which the catch block inspects.
                response.EnsureSuccessStatusCode();

                user = JsonConvert.DeserializeObject<UserModel>(response.Content.ReadAsStringAsync().Result);

            }
            catch (Exception ex)
            {
                // A 403 reply produces a message containing "(Forbidden)". It is mapped to a fixed
                // user-facing message, and every other failure passes its own text through.
                if (ex.Message.Contains("(Forbidden)"))
                {
                    _result = "Unable to authenticate user";
                }
                else
                { 
                    _result = ex.Message;
                }
            }

            // On failure this is still the locally built object holding the typed email and
            // password, not null. Callers must check Result to detect a failed login.
            return user;
        }

        /// <summary>
        /// Get list of missions to which the user has been assigned
        /// </summary>
        public async Task<List<MissionExchange>> FetchUserMissions(UserModel user)
        {
            _result = "";
            // Empty-list default returned when the request or deserialization fails.
            var retVal = new List<MissionExchange>();
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/FetchUserMissions", content);
                response.EnsureSuccessStatusCode();

                // A body of JSON null deserializes to null, which replaces the empty default.
                retVal = JsonConvert.DeserializeObject<List<MissionExchange>>(
                    response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                _result = ex.Message;
            }

            return retVal;
        }

        /// <summary>
        /// Get all files for the mission
        /// 1 Documents
        /// 2 KML
        /// 3 Risk Assessment
        /// 4 Checklist
        /// </summary>
        public async Task<MissionDetailExchange> InitialiseMission(UserModel user, long missionId)
        {
            _result = "";
            var retVal = new MissionDetailExchange();

            try
            {
                // The mission id is boxed into Tag and sent as a JSON number.
                user.Tag = missionId;
                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/InitialiseMission", content);
                response.EnsureSuccessStatusCode();

                // The reply describes the mission's files in the categories listed in the summary.
                retVal = JsonConvert.DeserializeObject<MissionDetailExchange>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                _result = ex.Message;
            }

            // On failure this is an empty MissionDetailExchange, not null.
            return retVal;
        }

        /// <summary>
        /// Download file and save to specified folder. FilePath and name of saveFolder
        /// </summary>
        /// <param name="user">
        /// Sender details</param>
        /// <param name="fileName">
        /// Name of file to download</param>
        /// <param name="remoteName">
        /// Name of file on server which is different from local name. 
        /// If FileName is a short name only, then use this parameter for path and location on the server</param>
        /// <returns>
        /// Empty string or error message</returns>
        public async Task<string> DownloadFileAsync(UserModel user, string saveFolder, string fileName, string remoteName = null)
        {
            // Result is reset but is only set again when offline. Download errors are reported
            // through the returned string instead.
            _result = "";
            var retString = "";

            // Offline checks skip the request entirely and return the connectivity message.
            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The server path is remoteName when given, otherwise fileName itself.
                    user.Tag = remoteName ?? fileName;
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/downloadfile", content);
                    response.EnsureSuccessStatusCode();

                    //strip the Local name out from the fileName
                    var lFileName = fileName.Substring(fileName.LastIndexOf(@"\") + 1);

                    // The local name is the text after the last backslash. For example
                    // "docs\plan.pdf" gives "plan.pdf", and a name with no backslash gives
                    // LastIndexOf -1, so the whole name is kept.
                    var filePath = FileIO.GetFolderPath(saveFolder, lFileName);
                    // An existing folder gets its old copy deleted first. File.OpenWrite does not
                    // truncate, so a shorter new file would otherwise keep trailing bytes of the
                    // old one.
                    if (FileIO.FolderExists(saveFolder))
                    {
                        FileIO.DeleteFile(saveFolder, lFileName);
                    }
                    else
                    {
                        // A missing folder is created before OpenWrite, which fails if the
                        // directory does not exist.
                        FileIO.CreateFolder(saveFolder);
                    }

                    // The whole body is buffered in memory and written in one call. The using
                    // block closes the file before the success log line.
                    using (var fileHandler = System.IO.File.OpenWrite(filePath))
                    {
                        var byteContent = await response.Content.ReadAsByteArrayAsync();
                        await fileHandler.WriteAsync(byteContent, 0, byteContent.Length);
                    }

                    FileIO.LogEvent("Downloaded file " + filePath);
                }
                catch (Exception ex)
                {
                    // The full exception, with stack trace, goes to the event log. Only its
                    // message is returned to the caller.
                    FileIO.LogEvent("Downloaded file failed: " + ex.ToString());
                    retString = ex.Message;
                }
            }
            else
            {
                // Offline is the one path where the message is set in both Result and the return
                // value.
                _result = NetworkAccess.StatusMessage; 
                retString = NetworkAccess.StatusMessage;
            }

            return retString;
        }

        /// <summary>
        /// Synchronise flight folios between server and client. 
        /// This method will combine updates on the server and client side.
        /// Only available setting is MissionId
        /// </summary>
        public async Task<List<FlightFolioModel>> SyncFlightFolios(UserModel user, List<FlightFolioModel> flights)
        {
            _result = "";
            var retFlights = new List<FlightFolioModel>();
            try
            {
                // A non-empty list is serialized to a JSON string inside Tag, so it is encoded
                // twice in the body. A null or empty list sends only the session MissionId.
                if (flights != null && flights.Count > 0)
                {
                    var fltList = JsonConvert.SerializeObject(flights);
                    user.Tag = fltList;
                }
                else
                {
                    user.Tag = App.SessionSettings.MissionId;
                }

                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/SyncFlightFolios", content);
                response.EnsureSuccessStatusCode();

                // The server's combined list replaces nothing locally. Callers receive it and
                // decide what to store.
                retFlights = JsonConvert.DeserializeObject<List<FlightFolioModel>>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                _result = ex.Message;
            }

            // Empty on failure, which looks the same as a mission with no flights unless Result is
            // checked.
            return retFlights;
        }

        /// <summary>
        /// Get total flying hours for all flights of aircraft. 
        /// This will be a cumulative number over all missions for this aircraft / platform
        /// </summary>
        /// <param name="registration">
        /// Aircraft / platform regid</param>
        public async Task<double> GetFlightHours(UserModel user, string registration)
        {
            _result = "";
            var hours = 0.0;
            try
            {
                // Tag is the registration string, and the server totals flights for it across
                // missions.
                user.Tag = registration;
                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/FlightHours", content);
                response.EnsureSuccessStatusCode();

                // The body must be a bare JSON number. A failure returns 0.0, the same as a real
                // zero, so check Result.
                hours = JsonConvert.DeserializeObject<double>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                _result = ex.Message;
            }

            return hours;
        }

        /// <summary>
        /// Get total flying minutes for all flights of aircraft. 
        /// This will be a cumulative number over all missions for this aircraft / platform
        /// </summary>
        /// <param name="registration">
        /// Aircraft / platform regid</param>
        public async Task<int> GetFlightMinutes(UserModel user, string registration)
        {
            _result = "";
            var minutes = 0;
            try
            {
                // Same request shape as GetFlightHours, sent to a different route.
                user.Tag = registration;
                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/FlightMinutes", content);
                response.EnsureSuccessStatusCode();

                // The body must parse as a JSON integer. On failure 0 is returned with the message
                // in Result.
                minutes = JsonConvert.DeserializeObject<int>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                _result = ex.Message;
            }

            return minutes;
        }

        /// <summary>
        /// Download checklists from the server
        /// </summary>
        public async Task<string> DownloadChecklists(UserModel user, long missionId)
        {
            _result = "";
            var checklist = "";
            try
            {
                // Unlike InitialiseMission, the mission id is sent as a string here, not a number.
                user.Tag = missionId.ToString();
                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("api/v1/LoadChecklist", content);
                response.EnsureSuccessStatusCode();

                var responseData = response.Content.ReadAsStringAsync().Result;
                // An empty body leaves checklist as "", so callers get "" both for no checklist
                // and for a failure.
                if (response != null && !string.IsNullOrEmpty(responseData))
                {
                    checklist = responseData;
                }
            }
            catch (Exception ex)
            {
                _result = ex.Message;
            }

            return checklist ?? "";
        }
        /// <summary>
        /// Upload completed checklist to server
        /// </summary>
        public async Task<bool> UploadChecklist(UserModel user, long missionId, string jsonChecklists)
        {
            _result = "";
            var success = false;

            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The mission id and JSON are joined with no separator. For example 42 and
                    // "[{...}]" become "42[{...}]".
                    var tag = missionId.ToString() + jsonChecklists;
                    user.Tag = tag;
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/SaveChecklist", content);
                    response.EnsureSuccessStatusCode();

                    // The server replies with a JSON boolean. False is returned for a negative
                    // reply, a failure, or no connection.
                    success = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return success;
        }

        /// <summary>
        /// Upload a string to server to a specific action
        /// </summary>
        public async Task<bool> UploadString(UserModel user, string serverAction, long missionId, string uploadString)
        {
            _result = "";
            var success = false;

            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The three parts are joined with "|". For example action "Notes", mission 42
                    // and text "abc" give "Notes|42|abc".
                    var tag = serverAction + "|" + missionId.ToString() + "|" + uploadString;
                    user.Tag = tag;
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/UploadString", content);
                    response.EnsureSuccessStatusCode();

                    success = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return success;
        }

        /// <summary>
        /// Fetch weather data from server.
        /// Check internet connection before calling this method!
        /// </summary>
        public async Task<WeatherModel> FetchWeather(UserModel user, double latitude, double longitude)
        {
            _result = "";
            var wxd = new WeatherModel();
            // The summary asks callers to check the connection, but this method also checks and
            // returns an empty WeatherModel when offline.
            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The order is latitude first, then longitude. It is sent as a JSON array
                    // string such as "[51.5,-0.1]" inside Tag.
                    var coords = new double[2];
                    coords[0] = latitude;
                    coords[1] = longitude;
                    user.Tag = JsonConvert.SerializeObject(coords);
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/SpotWeather", content);
                    response.EnsureSuccessStatusCode();

                    wxd = JsonConvert.DeserializeObject<WeatherModel>(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return wxd;
        }
        /// <summary>
        /// Fetch KpIndex data from server.
        /// Check internet connection before calling this method!
        /// </summary>
        public async Task<List<KpiForecast>> FetchKpi(UserModel user, long idMission)
        {
            _result = "";
            var kpiF = new List<KpiForecast>();
            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The mission id is sent as a JSON number in Tag.
                    user.Tag = idMission;
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/KpIndexForecast", content);
                    response.EnsureSuccessStatusCode();

                    kpiF = JsonConvert.DeserializeObject<List<KpiForecast>>(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return kpiF;
        }
        /// <summary>
        /// Get the latest filename in array of filenames that match the mask provided
        /// E.g "boo.foo" will return a fully resolved filename boo.foo_(siteId)_(date)_(time).osr
        /// Check internet connection before calling this method!
        /// </summary>
        public async Task<string> GetLatestFileName(UserModel user, string fileMask)
        {
            _result = "";
            string latestFileName = "";
            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The mask from the summary example goes in Tag, and the server resolves it to
                    // the newest matching name.
                    user.Tag = fileMask;
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/GetLatestFileName", content);
                    response.EnsureSuccessStatusCode();

                    // The raw body is returned without JSON decoding, so the string is exactly the
                    // text the server sent.
                    latestFileName = response.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return latestFileName;
        }

        /// <summary>
        /// Fetches the aircraft list for the maintenance page. Only the user is sent, with whatever
        /// Tag it already carries from an earlier call.
        /// </summary>
        public async Task<List<Views.MaintenancePage.AircraftMaintModel>> GetAircraftList(UserModel user)
        {
            _result = "";
            var aircraftList = new List<Views.MaintenancePage.AircraftMaintModel>();
            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/LoadAircraftList", content);
                    response.EnsureSuccessStatusCode();

                    // This method awaits the body read, while the others read it through Result.
                    var responseContent = await response.Content.ReadAsStringAsync();
                    aircraftList = JsonConvert.DeserializeObject<List<Views.MaintenancePage.AircraftMaintModel>>(responseContent);
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return aircraftList;
        }

        /// <summary>
        /// Closes a mission on the server by sending hashes of the local flight list and checklist
        /// with a report and distribution map. It returns the server's list of strings.
        /// </summary>
        public async Task<List<string>> CheckAndClose(UserModel user, string report, Dictionary<string, string> distribution)
        {
            _result = "";
            var retVal = new List<string>();
            if (NetworkAccess.InternetConnected())
            {
                try
                {
                    // The mission is read from mission.json in the session's mission folder, so
                    // that file must exist before closing.
                    var mission = JsonConvert.DeserializeObject<MissionDetailExchange>(
                        FileIO.ReadFileToText(App.SessionSettings.MissionFolder, "mission.json"));
                    // The flight list is serialized again rather than read as file bytes, so the
                    // hash depends on Json.NET's output for ListOfFlights.
                    var checkSumFlightList = JsonConvert.SerializeObject(mission.ListOfFlights);
                    // The checklist file is named from the session operator code plus
                    // "_checklist.json" and is hashed as stored text.
                    var checkSumChecklist = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, App.SessionUser.OperatorCode + "_checklist.json");
                    var md5FlightList = Launchpad.LIB.Crypto.MD5.CreateHashString(checkSumFlightList);
                    var md5Checklist = Launchpad.LIB.Crypto.MD5.CreateHashString(checkSumChecklist);
                    // The server reads these by position: mission id, flight-list hash, checklist
                    // hash, report, distribution. Reordering them changes meaning.
                    var data = new object[] {
                        mission.IdMission,
                        md5FlightList,
                        md5Checklist,
                        report,
                        distribution
                    };
                    user.Tag = data;
                    var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/v1/TestAndClose", content);
                    response.EnsureSuccessStatusCode();

                    retVal = JsonConvert.DeserializeObject<List<string>>(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception ex)
                {
                    _result = ex.Message;
                }
            }
            else
            {
                _result = NetworkAccess.StatusMessage;
            }

            return retVal;
        }
    }
}
