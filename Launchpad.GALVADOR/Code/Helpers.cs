using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Launchpad.GALVADOR.Code
{
    public static class Helpers
    {
        /// <summary>
        /// Converts a .NET Datetime to the Unit Timestamp (seconds since 1970/01/01)
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Int64 ToUnixTimestamp(DateTime target)
        {
            // Local times are converted to UTC first. Unspecified times are treated as already
            // UTC.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Convert.ToInt64 rounds to the nearest second with ties to even, so 0.5 s gives 0 and
            // 1.5 s gives 2.
            return Convert.ToInt64(((target.Kind == DateTimeKind.Local ? target.ToUniversalTime() : target) - epoch).TotalSeconds);
        }

        /// <summary>
        /// Gets the most recent file in a folder  conforming to some file mask, e.g. receiver.*.log returns receiver.20181212T03000.log
        /// in file name order (default) or in LastWriteDateTime order (if chosen)
        /// </summary>
        /// <param name="folder">The full folder path to search in</param>
        /// <param name="fileMask">The file mask to search for, e.g. 'receiver.*.log'</param>
        /// <returns>The filename only of the file in the folder</returns>
        public static string GetLatestFile(string folder, string fileMask, bool orderByFileName = true)
        {
            // Returns "" when the folder is missing or nothing matches the mask. Otherwise it
            // returns the file name only.
            string mostRecentFile = "";
            // see if folder exists and exit if not
            if (!Directory.Exists(folder))
                return "";
            DirectoryInfo dir = new DirectoryInfo(folder);

            // Order the file list in descending order
            FileInfo[] files = dir.GetFiles(fileMask);
            if (files.Length > 0)
            {
                // this code allows us to search by last written datetime, or filename, orderby on filename will yield the latest file
                // generated on date/time basis, but we may want to find out the last written file, so order for that option is also
                // enabled
                var sortedList = (orderByFileName == true) ? files.OrderByDescending(a => a.Name).ToList() : files.OrderByDescending(a => a.LastWriteTimeUtc).ToList();
                // Get latest file
                mostRecentFile = sortedList[0].Name;
            }

            return mostRecentFile;
        }

        /// <summary>
        /// Used to clear out files older than a given age e.g. log files, how old do we want to let them go ?
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileMask"></param>
        /// <param name="maxAge"></param>
        /// <returns></returns>
        public static Task<int> DeleteOlderFile(string folder, string fileMask, int maxAge)
        {
            // see if folder exists and exit if not
            if (!Directory.Exists(folder))
                return Task.FromResult(-1);
            // Returns -1 for a missing folder and otherwise the number of files deleted. maxAge is
            // in days. A failing delete throws out of the method.
            int iFileCount = 0;
            DirectoryInfo dir = new DirectoryInfo(folder);

            FileInfo[] files = dir.GetFiles(fileMask);

            foreach (FileInfo file in files)
            {
                // Only files last written more than maxAge days before now are deleted.
                if (file.LastWriteTimeUtc < DateTime.UtcNow.AddDays(-maxAge))
                {
                    file.Delete();
                    iFileCount++;
                }
            }

            return Task.FromResult(iFileCount);
        }
        /// <summary>
        /// fileName is passed as a full path to the single-argument ReadFileToText. The upload is
        /// tagged "LOG" with the current mission id, or 0. The log calls are not awaited.
        /// </summary>
        private static async Task UploadLogAsync(string fileName)
        {
            try
            {
                Http http = new Http();
                var fileContent = FileIO.ReadFileToText(fileName);
                var missionId = Launchpad.GALVADOR.App.SessionSettings != null ? Launchpad.GALVADOR.App.SessionSettings.MissionId : 0;
                if (await http.UploadString(Launchpad.GALVADOR.App.SessionUser, "LOG", missionId, fileContent))
                {
                    FileIO.LogEvent("File uploaded to server " + fileName);
                }
                else
                {
                    FileIO.LogEvent("Failed to uploaded " + fileName + " to server. " + http.Result);
                }
            }
            catch (Exception ex)
            {
                FileIO.LogEvent(ex.ToString());
            }
        }
    }
}
