// Stand-in for the Launchpad API server (not to be had here): the answers to the app's api/v1 calls, computed from
// the data files and the request (a UserModel whose Tag carries the arguments), with the app's uploads kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launchpad.LIB.Crypto;
using Launchpad.LIB.Models;
using Launchpad.LIB.Models.Exchange;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Launchpad.LIB.Models.MissionModel;

namespace Launchpad.Server
{
    public class ServerData
    {
        public List<OperatorModel> Operators { get; set; }
        public List<ClientModel> Clients { get; set; }
        public List<AircraftModel> Aircraft { get; set; }
        public List<BatteryModel> Batteries { get; set; }
        public List<MissionModel> Missions { get; set; }
        public List<FlightFolioModel> Flights { get; set; }
    }

    public class WeatherStation
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public List<WeatherModel> Observations { get; set; }
    }

    public class LaunchpadServer
    {
        private readonly object _gate = new object();
        private readonly string _files;
        private readonly List<PersonnelModel> _people;
        private readonly List<WeatherStation> _weather;
        private readonly List<double[]> _kpDays;
        private readonly Dictionary<string, PersonnelModel> _tokens = new Dictionary<string, PersonnelModel>();
        private long _nextFlightId;

        /// <summary>The missions and flights as they are now (status changes and synced flights included).</summary>
        public ServerData Data { get; }

        /// <summary>What the app uploaded, by "ACTION|missionId" (CHKL, ACTW, REPORT, DISTRIBUTION: the latest; LOG: all, appended).</summary>
        public Dictionary<string, string> Uploads { get; } = new Dictionary<string, string>();

        public LaunchpadServer(string dataDir)
        {
            _files = Path.GetFullPath(Path.Combine(dataDir, "files"));
            _people = Read<List<PersonnelModel>>(dataDir, "users.json");
            Data = Read<ServerData>(dataDir, "missions.json");
            _weather = Read<List<WeatherStation>>(dataDir, "weather.json");
            _kpDays = Read<List<JObject>>(dataDir, "kp.json").Select(day => day["Kp"].ToObject<double[]>()).ToList();
            _nextFlightId = Data.Flights.Select(f => f.IdFlightFolio).DefaultIfEmpty(0).Max();
        }

        public IResult Handle(string call, string body)
        {
            UserModel request;
            try
            {
                request = JsonConvert.DeserializeObject<UserModel>(body);
            }
            catch (JsonException)
            {
                request = null;
            }
            if (request == null)
            {
                return Results.BadRequest();
            }
            lock (_gate)
            {
                if (call.Equals("Authenticate", StringComparison.OrdinalIgnoreCase))
                {
                    return Authenticate(request);
                }
                if (request.Token == null || !_tokens.TryGetValue(request.Token, out var user))
                {
                    return Results.StatusCode(403);
                }
                try
                {
                    return Answer(call.ToLowerInvariant(), user, request.Tag);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is JsonException
                    || ex is ArgumentException || ex is IndexOutOfRangeException || ex is OverflowException || ex is NullReferenceException)
                {
                    return Results.BadRequest(ex.Message);
                }
            }
        }

        private IResult Answer(string call, PersonnelModel user, object tag)
        {
            MissionModel m;
            IResult refused;
            switch (call)
            {
                case "fetchusermissions":
                    return Json(Data.Missions.Where(x => IsCrew(x, user) && x.MissionStatus >= MissionState.Open)
                        .OrderBy(x => x.MissionStart).Select(x => new MissionExchange
                        {
                            IdMission = x.IdMission,
                            IssueNumber = x.IssueNumber,
                            MissionStatus = (int)x.MissionStatus,
                            MissionStart = x.MissionStart,
                            Registration = AircraftOf(x).FirstOrDefault()?.Registration,
                            ClientName = Data.Clients.Find(c => c.IdClient == x.IdClient)?.ClientName,
                            JobType = x.JobType,
                            LocationDescription = x.LocationDescription,
                            FileNameFOM = FomName(x)
                        }).ToList());

                case "initialisemission":
                    if ((refused = Mission(user, Id(tag), true, out m)) != null) return refused;
                    var detail = Clone<MissionDetailExchange>(m);
                    detail.FileNameFOM = FomName(m);
                    detail.Operator = Data.Operators.Find(o => o.OperatorCode == m.OperatorCode);
                    detail.Client = Data.Clients.Find(c => c.IdClient == m.IdClient);
                    detail.ListOfAircraft = AircraftOf(m);
                    detail.ListOfCrew = _people.Where(p => IsCrew(m, p)).Select(p => Clone<PersonnelModel>(p)).ToList();
                    detail.ListOfCrew.ForEach(p => p.Password = null);
                    detail.ListOfKeyPersonnel = new List<PersonnelModel>();
                    detail.ListOfBattery = Ids(m.BatteryList).Select(i => Data.Batteries.Find(b => b.IdBatteries == i)).Where(b => b != null).ToList();
                    detail.ListOfCameras = new List<CameraModel>();
                    detail.ListOfRadios = new List<RadioModel>();
                    detail.ListOfFlights = FlightsOf(m.IdMission);
                    detail.ListOfDefects = new List<RpasDefectModel>();
                    return Json(detail);

                case "downloadfile":
                    var path = Inside((string)tag);
                    if (path == null) return Results.BadRequest("Outside the file store");
                    if (!File.Exists(path)) return Results.NotFound();
                    return Results.File(File.ReadAllBytes(path), path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/octet-stream");

                case "loadchecklist":
                    if ((refused = Mission(user, Id(tag), false, out m)) != null) return refused;
                    var template = Checklist(user.OperatorCode);
                    return template == null ? Results.NotFound() : Results.Text(template, "application/json");

                case "uploadstring":
                    var parts = ((string)tag).Split('|', 3);
                    return Upload(user, parts[0].ToUpperInvariant(), long.Parse(parts[1]), parts.Length > 2 ? parts[2] : "");

                case "savechecklist":
                    var text = (string)tag;
                    int digits = text.TakeWhile(char.IsDigit).Count();
                    return Upload(user, "CHKL", long.Parse(text.Substring(0, digits)), text.Substring(digits));

                case "syncflightfolios":
                    var sent = tag is string s && s.TrimStart().StartsWith("[") ? JsonConvert.DeserializeObject<List<FlightFolioModel>>(s) : new List<FlightFolioModel>();
                    long missionId = sent.Count > 0 ? sent[0].IdMission : Id(tag);
                    if ((refused = Mission(user, missionId, true, out m)) != null) return refused;
                    foreach (var f in sent.Where(f => f.IdMission == missionId))
                    {
                        int at = f.IdFlightFolio > 0 ? Data.Flights.FindIndex(x => x.IdFlightFolio == f.IdFlightFolio && x.IdMission == missionId) : -1;
                        if ((f.FolioStatus ?? "").StartsWith("D", StringComparison.OrdinalIgnoreCase))
                        {
                            if (at >= 0) Data.Flights.RemoveAt(at);
                        }
                        else if (at >= 0)
                        {
                            Data.Flights[at] = f;
                        }
                        else
                        {
                            f.IdFlightFolio = ++_nextFlightId;
                            Data.Flights.Add(f);
                        }
                    }
                    return Json(FlightsOf(missionId));

                case "flightminutes":
                case "flighthours":
                    var aircraft = Data.Aircraft.Find(a => a.OperatorCode == user.OperatorCode && string.Equals(a.Registration, (string)tag, StringComparison.OrdinalIgnoreCase));
                    if (aircraft == null) return Results.NotFound();
                    int minutes = aircraft.EntryMinutes + FlownMinutes(aircraft.Registration);
                    return call == "flightminutes" ? Json(minutes) : Json(minutes / 60.0);

                case "spotweather":
                    var point = TagAs<double[]>(tag);
                    var station = _weather.OrderBy(w => Distance(w, point[0], point[1])).First();
                    var wx = Clone<WeatherModel>(station.Observations.OrderByDescending(o => o.SourceTime).First());
                    var kp = KpForecast().Find(k => k.From <= wx.SourceTime && k.Until > wx.SourceTime);
                    wx.KpIndex = kp == null ? 0 : (int)kp.Value;
                    return Json(wx);

                case "kpindexforecast":
                    if ((refused = Mission(user, Id(tag), false, out m)) != null) return refused;
                    return Json(KpForecast());

                case "getlatestfilename":
                    var mask = ((string)tag).Replace('\\', '/');
                    var folder = Inside(Path.GetDirectoryName(mask) ?? "");
                    if (folder == null) return Results.BadRequest("Outside the file store");
                    if (!Directory.Exists(folder)) return Results.Text("");
                    return Results.Text(Directory.GetFiles(folder, Path.GetFileName(mask)).Select(Path.GetFileName)
                        .OrderByDescending(n => n, StringComparer.Ordinal).FirstOrDefault() ?? "");

                case "loadaircraftlist":
                    return Json(Data.Aircraft.Where(a => a.OperatorCode == user.OperatorCode).Select(WithTotal).ToList());

                case "testandclose":
                    var args = TagAs<JArray>(tag);
                    if ((refused = Mission(user, (long)args[0], false, out m)) != null) return refused;
                    var corrections = new List<string>();
                    if (m.MissionStatus != MissionState.Active && m.MissionStatus != MissionState.Published)
                    {
                        corrections.Add(m.MissionStatus == MissionState.Closed ? "The mission is already closed"
                            : "The mission is " + m.MissionStatus.ToString().ToLowerInvariant() + ", it can't be closed");
                    }
                    else
                    {
                        if (!SameHash(JsonConvert.SerializeObject(FlightsOf(m.IdMission)), (string)args[1]))
                            corrections.Add("The flight folios differ from the server's: sync the flights");
                        Uploads.TryGetValue("CHKL|" + m.IdMission, out var checklist);
                        if (!SameHash(checklist ?? Checklist(m.OperatorCode) ?? "", (string)args[2]))
                            corrections.Add("The checklists differ from the server's: sync the checklists");
                    }
                    if (corrections.Count > 0) return Json(corrections);
                    m.MissionStatus = MissionState.Closed;
                    m.Report = (string)args[3];
                    Uploads["REPORT|" + m.IdMission] = m.Report;
                    Uploads["DISTRIBUTION|" + m.IdMission] = args.Count > 4 ? args[4].ToString(Formatting.None) : "{}";
                    return Json(new List<string> { "OK" });

                default:
                    return Results.NotFound();
            }
        }

        private IResult Authenticate(UserModel request)
        {
            var p = _people.Find(x => !string.IsNullOrEmpty(x.Password) && x.Password == request.Password
                && string.Equals(x.Email, request.Email, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                return Results.StatusCode(403);
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = p;
            return Json(new UserModel
            {
                IdPersonnel = p.IdPersonnel,
                LastName = p.LastName,
                FirstName = p.FirstName,
                OperatorCode = p.OperatorCode,
                Email = p.Email,
                Password = request.Password,
                SiteRole = (UserRole)p.SiteRole,
                ValidPilot = p.QualificationPilot && p.LicenceExpires > DateTime.UtcNow,
                ValidRMT = p.QualificationRMT && p.RMTLicenceExpires > DateTime.UtcNow,
                Status = p.EmpStatus,
                Token = token
            });
        }

        /// <summary>CHKL and ACTW keep the latest payload of an open mission of the user's; LOG appends; other actions: false.</summary>
        private IResult Upload(PersonnelModel user, string action, long missionId, string payload)
        {
            if (action == "LOG")
            {
                Uploads.TryGetValue("LOG|" + missionId, out var log);
                Uploads["LOG|" + missionId] = log + payload;
                return Json(true);
            }
            if (action != "CHKL" && action != "ACTW")
            {
                return Json(false);
            }
            var refused = Mission(user, missionId, true, out _);
            if (refused != null)
            {
                return refused;
            }
            Uploads[action + "|" + missionId] = payload;
            return Json(true);
        }

        /// <summary>The mission if the user is of its crew (else 403; none: 404); with writable, only a published or active one (else 403).</summary>
        private IResult Mission(PersonnelModel user, long id, bool writable, out MissionModel m)
        {
            m = Data.Missions.Find(x => x.IdMission == id);
            if (m == null) return Results.NotFound();
            if (!IsCrew(m, user)) return Results.StatusCode(403);
            if (writable && m.MissionStatus != MissionState.Published && m.MissionStatus != MissionState.Active) return Results.StatusCode(403);
            return null;
        }

        private static bool IsCrew(MissionModel m, PersonnelModel p)
        {
            return p.IdPersonnel > 0 && new long[] { m.IdPilot, m.IdObserver, m.IdSpotter, m.IdSecurity }.Contains(p.IdPersonnel);
        }

        private static string FomName(MissionModel m)
        {
            return "FOM_" + m.IdMission + "_" + m.IssueNumber + ".pdf";
        }

        private List<AircraftModel> AircraftOf(MissionModel m)
        {
            var ids = Ids(m.AircraftList).DefaultIfEmpty(m.IdAircraft);
            return ids.Select(i => Data.Aircraft.Find(a => a.IdAircraft == i)).Where(a => a != null).Select(WithTotal).ToList();
        }

        private AircraftModel WithTotal(AircraftModel a)
        {
            var copy = Clone<AircraftModel>(a);
            copy.TotalMinutes = a.EntryMinutes + FlownMinutes(a.Registration);
            return copy;
        }

        private int FlownMinutes(string registration)
        {
            return Data.Flights.Where(f => string.Equals(f.Registration, registration, StringComparison.OrdinalIgnoreCase))
                .Sum(f => Math.Max(0, (int)Math.Round((f.OnBlocks - f.OffBlocks).TotalMinutes)));
        }

        private List<FlightFolioModel> FlightsOf(long missionId)
        {
            return Data.Flights.Where(f => f.IdMission == missionId).OrderBy(f => f.OffBlocks).ThenBy(f => f.IdFlightFolio).ToList();
        }

        private string Checklist(string operatorCode)
        {
            var path = Inside("Uploads/Operator/" + operatorCode + "_checklist.json");
            return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>The full path of a name or relative path (\ or /) in the file store, or null if it lies outside.</summary>
        private string Inside(string relative)
        {
            var full = Path.GetFullPath(Path.Combine(_files, relative.Replace('\\', '/')));
            return full == _files || full.StartsWith(_files + Path.DirectorySeparatorChar) ? full : null;
        }

        private static bool SameHash(string held, string md5)
        {
            return string.Equals(MD5.CreateHashString(held), md5, StringComparison.OrdinalIgnoreCase);
        }

        private static double Distance(WeatherStation w, double latitude, double longitude)
        {
            double dx = (w.Longitude - longitude) * Math.Cos((w.Latitude + latitude) * Math.PI / 360);
            double dy = w.Latitude - latitude;
            return dx * dx + dy * dy;
        }

        /// <summary>The stored Kp days, in their order, laid onto consecutive days from the day before today (UTC), eight 3-hour periods a day.</summary>
        private List<KpiForecast> KpForecast()
        {
            var first = DateTime.UtcNow.Date.AddDays(-1);
            return _kpDays.SelectMany((values, d) => values.Select((kp, i) =>
                new KpiForecast(first.AddDays(d).AddHours(3 * i), first.AddDays(d).AddHours(3 * i + 3), kp))).ToList();
        }

        private static IEnumerable<long> Ids(string list)
        {
            return (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim()));
        }

        private static long Id(object tag)
        {
            return tag is string s ? long.Parse(s.Trim()) : Convert.ToInt64(tag);
        }

        private static T TagAs<T>(object tag)
        {
            return tag is JToken token ? token.ToObject<T>() : JsonConvert.DeserializeObject<T>((string)tag);
        }

        private static T Clone<T>(object o)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));
        }

        private static T Read<T>(string dataDir, string name)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(dataDir, name)));
        }

        private static IResult Json(object o)
        {
            return Results.Text(JsonConvert.SerializeObject(o), "application/json");
        }
    }
}
