// Stand-in for Xamarin.Essentials (not served here), written for Launchpad GALVADOR: only the members the app
// uses. Connectivity is switchable by the host and tests; Preferences are kept in a JSON file in the documents folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        // The host's "offline"/"online" and the tests set this.
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class MainThread
    {
        /// <summary>
        /// Always queued here, even when called on the main thread, where Xamarin.Essentials runs
        /// the action at once.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public static class Preferences
    {
        static readonly object gate = new object();

        // Read on each call so that a new HOME takes effect.
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "preferences.json");

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        static string Find(string key)
        {
            lock (gate)
            {
                return Read().TryGetValue(key, out string value) ? value : null;
            }
        }

        static void Store(string key, string value)
        {
            lock (gate)
            {
                var all = Read();
                if (value == null)
                {
                    all.Remove(key);
                }
                else
                {
                    all[key] = value;
                }
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        public static string Get(string key, string defaultValue) => Find(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Find(key), out bool b) ? b : defaultValue;

        public static void Set(string key, string value) => Store(key, value);

        public static void Set(string key, bool value) => Store(key, value.ToString());
    }

    /// <summary>
    /// Read from the app assembly's version attributes here; Xamarin.Essentials reads the installed
    /// app package's version name and build number.
    /// </summary>
    public static class VersionTracking
    {
        static Assembly App => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Launchpad.GALVADOR") ?? Assembly.GetEntryAssembly();

        public static string CurrentVersion
        {
            get
            {
                string v = App?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(v) ? App?.GetName().Version?.ToString(3) ?? "1.0.0" : v.Split('+')[0];
            }
        }

        public static string CurrentBuild
        {
            get
            {
                Version v = Version.TryParse(App?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version, out Version f) ? f : App?.GetName().Version ?? new Version(1, 0);
                return (v.Revision > 0 ? v.Revision : Math.Max(v.Build, 0)).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
