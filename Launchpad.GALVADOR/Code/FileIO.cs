using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Code
{
    /// <summary>
    /// Exposes access to file IO via a common set of methods
    /// 
    /// The codes below expose a common interface that uses the native library appropriate for the platform that app
    /// is operating on.
    /// 
    /// </summary>
    public class FileIO
    {
        /// <summary>
        /// Splits on both separators and drops empty entries, so "/a//b/" gives ["a","b"]. No
        /// segment then starts with a separator, which would make Path.Combine discard everything
        /// before it.
        /// </summary>
        protected static string[] FoldersToArray(string folder)
        {
            // Sanitise the path by breaking path separated into an array of folder names (and possibly a filename)
            char[] splitChars = { '/', '\\' };
            return folder.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns null on any failure, including a missing file. The whole file is read into
        /// memory, so the returned stream does not keep the file open.
        /// </summary>
        public static Stream ReadFileToStream(string subFolder, string fileName)
        {
            string filePath = GetFolderPath(subFolder, fileName);
            try
            {
                return new MemoryStream(File.ReadAllBytes(filePath));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a stream to a file, assuming that it is in binary format.  This also works to write any type of string to a file
        /// </summary>
        /// <param name="subFolder">The subfolder to write the file to.</param>
        /// <param name="fileName">The name of the file to be written to</param>
        /// <param name="writeStream">The stream to write to the file</param>
        public static async Task WriteStreamToFileAsync(string subFolder, string fileName, Stream writeStream)
        {
            // FileMode.Create truncates an existing file, so the output always replaces it.
            string filePath = GetFolderPath(subFolder, fileName);

            using FileStream outputFileStream = File.Open(filePath, FileMode.Create);
            // Rewinds first so the whole stream is copied even if the caller has just written to
            // it. This requires a seekable stream.
            writeStream.Position = 0;
            await writeStream.CopyToAsync(outputFileStream);
            await writeStream.FlushAsync();
            // The caller's stream is closed here and cannot be used after this call.
            writeStream.Close();

            await outputFileStream.FlushAsync();
            outputFileStream.Close();
        }

        /// <summary>
        /// Reads a file and returns its contents as a text string, when given the subfolder and filename
        /// </summary>
        /// <param name="subFolder">The subfolder to look for the filename in</param>
        /// <param name="fileName">The filename of the file to be read</param>
        /// <returns>If found, returns the file as string, otherwise null</returns>
        public static string ReadFileToText(string subFolder, string fileName)
        {
            return ReadFile(GetFolderPath(subFolder, fileName));
        }

        /// <summary>
        /// Reads a file and returns its contents as a text string when given a full path/URL
        /// </summary>
        /// <param name="url">The URL of the file to read</param>
        /// <returns>If found, returns the file as string, otherwise null</returns>
        public static string ReadFileToText(string url)
        {
            return ReadFile(url);
        }

        /// <summary>
        /// Every exception, including a missing file, becomes null, so callers cannot tell a
        /// missing file from an unreadable one.
        /// </summary>
        private static string ReadFile(string fullPath)
        {
            try
            {
                return File.ReadAllText(fullPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a text string to a file, replacing the file if it already exists
        /// </summary>
        /// <param name="subFolder">The subfolder to save to the file under</param>
        /// <param name="fileName">The filename to create or replace</param>
        /// <param name="textToWrite">The text to store in the file</param>
        /// <param name="replaceFile">True if file should be replaced, if false, will try to append</param>
        public static void WriteTextToFile(string subFolder, string fileName, string textToWrite, bool replaceFile = true)
        {
            // Any failure is swallowed. The caller gets no sign that nothing was written.
            try
            {
                //Build our URL
                string url = GetFolderPath(subFolder, fileName);

                if (replaceFile)
                {
                    File.WriteAllText(url, textToWrite);
                }
                else
                {
                    File.AppendAllText(url, textToWrite);
                }
            }
            catch (Exception)
            {
                // Some form of file permission issue
            }
        }

        /// <summary>
        /// Appends a text string to a file
        /// </summary>
        /// <param name="subFolder">The subfolder to save to the file under</param>
        /// <param name="fileName">The filename to update</param>
        /// <param name="textToWrite">The text to store in the file</param>
        public static async Task WriteTextToFileAsync(string subFolder, string fileName, string textToWrite, bool append = true)
        {
            // Opens new text file
            try
            {
                //Build our URL
                string url = GetFolderPath(subFolder, fileName);

                // With append true this adds to the end of the file or creates it. With false the
                // file is overwritten. Failures are swallowed, so a lost log line goes unnoticed.
                using (StreamWriter outputFile = new StreamWriter(url, append))
                {
                    await outputFile.WriteAsync(textToWrite);
                }

            }
            catch (Exception)
            {
                // this can happen if file is locked or permisions ain't righ
            }

        }

        /// <summary>
        /// Removes a file from a given folder in local device storage
        /// </summary>
        /// <param name="subFolder">The subfolder to IO under</param>
        /// <param name="fileName">The filename to delete</param>
        public static void DeleteFile(string subFolder, string fileName)
        {
            try
            {
                //Build our URL
                string url = GetFolderPath(subFolder, fileName);

                // File.Delete does not throw for a missing file. Any other failure is swallowed.
                File.Delete(url);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes a folder from a given folder in app sandbox
        /// </summary>
        /// <param name="subFolder">The subfolder to IO under</param>
        public static void DeleteFolder(string subFolder)
        {
            try
            {
                string url = GetFolderPath(subFolder, "");
                // Directory.Delete without the recursive flag throws on a non-empty folder, and
                // that is swallowed. So only an empty folder is ever removed.
                Directory.Delete(url);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes all files in a folder, exposed second param enables recursive delete, default is false
        /// </summary>
        /// <param name="subFolder">The subfolder to IO under</param>
        /// <param name="recursive">True to delete all files in sub-folders and sub folders of sub-folders</param>
        public static void ClearFolder(string subFolder, bool recursive)
        {
            try
            {
                string url = GetFolderPath(subFolder, "");
                var dirInfo = new DirectoryInfo(url);

                // Top-level files are always deleted. The recursive flag only affects subfolders.
                // With false, the first non-empty subfolder throws and the remaining subfolders
                // are left in place.
                foreach (var file in dirInfo.GetFiles())
                {
                    file.Delete();
                }

                foreach (var subDirInfo in dirInfo.GetDirectories())
                {
                    subDirInfo.Delete(recursive);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Obtains a list of files in a folder returned as a list of strings of file names only
        /// </summary>
        /// <param name="subFolder">The subfolder to list under</param>
        /// <param name="mask">a mask to filter file names on, for example *.log will return all log files</param>
        /// <returns>A list of filenames as strings</returns>
        public static List<string> ListFiles(string subFolder, string mask = null)
        {
            //Get our folder
            string url = GetFolderPath(subFolder, "");
            // Returns an empty list when the folder does not exist. Directory.GetFiles returns
            // full paths, and a null mask lists every file.
            var retVal = new List<string>();

            // Now get our contents
            if (Directory.Exists(url))
            {
                string[] files;
                if (mask == null)
                {
                    files = Directory.GetFiles(url);
                }
                else
                {
                    files = Directory.GetFiles(url, mask);
                }

                retVal = files.ToList();
            }

            return retVal;
        }

        /// <summary>
        /// Returns a list of subfolders under a folder
        /// </summary>
        /// <param name="subFolder"></param>
        /// <returns></returns>
        public static List<string> ListFolders(string subFolder)
        {
            //Get our folder
            string url = GetFolderPath(subFolder, "");

            // Now get our contents
            if (Directory.Exists(url))
            {
                // Unlike ListFiles, this returns folder names only, not full paths.
                return Directory
                    .EnumerateDirectories(url)
                    .Select(fullFilename => new DirectoryInfo(fullFilename).Name)
                    .ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// Creates a subfolder that is relative to the root of the device localappdata folder
        /// </summary>
        /// <param name="subFolder">The subfolder to create</param>
        public static string CreateFolder(string subFolder)
        {
            try
            {
                // CreateDirectory succeeds if the folder already exists and returns its full path.
                // Null is returned only on failure.
                string url = GetFolderPath(subFolder, "");
                return Directory.CreateDirectory(url).FullName;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Tests if a subfolder exists in the device sandbox
        /// </summary>
        /// <param name="subFolder"></param>
        /// <returns></returns>
        public static bool FolderExists(string subFolder)
        {
            string url = GetFolderPath(subFolder, "");
            return Directory.Exists(url);
        }

        /// <summary>
        /// Returns true if a filename exists within a given folder
        /// </summary>
        /// <param name="subFolder">The subfolder to examine</param>
        /// <param name="fileName">The filename to be searched for</param>
        /// <returns></returns>
        public static bool FileExists(string subFolder, string fileName)
        {
            string url = GetFolderPath(subFolder, fileName);
            return File.Exists(url);
        }

        /// <summary>
        /// Returns the full path to the folder and if supplied, a file in it
        /// </summary>
        /// <param name="subFolder">The subfolder to locate</param>
        /// <param name="fileName">The filename to add to the path</param>
        /// <returns></returns>
        public static string GetFolderPath(string subFolder, string fileName = "")
        {
            string folderUrl = "";
            // A null subFolder is treated as the platform root folder.
            subFolder = subFolder ?? "";
            try
            {
                // Clean out backslashes, don't use Pathseparator as seems to make the APIs unhappy
                subFolder = subFolder.Replace("\\", "/");

                // Setup root URL based upon platform
                switch (Xamarin.Forms.Device.RuntimePlatform)
                {
                    case Device.iOS:
                        // On iOS files go in Library, a sibling of Documents, reached through a
                        // ".." segment. For example, Documents/../Library/sub.
                        folderUrl = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                        folderUrl = CombinePaths(folderUrl, "../Library/" + subFolder);
                        break;

                    case Device.Android:
                        folderUrl = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                        folderUrl = CombinePaths(folderUrl, subFolder);
                        break;

                    // On an unlisted platform folderUrl stays "". Path.Combine then returns just
                    // fileName, which is a relative path.
                    case Device.UWP:
                        folderUrl = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                        folderUrl = CombinePaths(folderUrl, subFolder);
                        break;
                }

                // Now add filename
                if (fileName != "")
                {
                    // fileName is not split like subFolder. A rooted fileName would replace the
                    // folder path entirely.
                    folderUrl = Path.Combine(folderUrl, fileName);
                }

            }
            catch
            {
                // Sub folder creates a whole variety of exceptions if given rubbish, so have to catch them.
            }

            return folderUrl;
        }

        /// <summary>
        /// Builds a valid URL from sub paths, you may need to supply your own FileName at the end
        /// Worth noting that .NET library only supports valid path segments.  So if you are looking for a url path that includes a shcema or special chars
        /// you may have to build it yourself
        /// </summary>
        /// <param name="currentPath"></param>
        /// <param name="subFolder"></param>
        /// <returns></returns>
        private static string CombinePaths(string currentPath, string subFolder)
        {
            string pathOut = currentPath;

            foreach (string subPath in FoldersToArray(subFolder))
            {
                pathOut = Path.Combine(pathOut, subPath);
            }

            return (pathOut);

        }

        /// <summary>
        /// Logs a .NET exception, writes it to 'error.log' in the base folder
        /// </summary>
        /// <param name="ex"></param>
        public static async Task LogEvent(Exception ex)
        {
            // Exceptions always go to error.log in the root folder, whichever session is active.
            await LogLocal("", "error.log", ex.ToString());
        }

        /// <summary>
        /// logs to either the mission.log, the user log or app.log depending upon whether a mission session is in progress
        /// </summary>
        /// <param name="logText"></param>
        public static async Task LogEvent(string logText)
        {
            // LIBRARY DEPENDENCY !!!
            string folder = "";
            string errorLog;
            // A selected mission logs into its own folder. Otherwise folder stays "", so the user
            // log and app log sit in the root folder.
            if (Launchpad.GALVADOR.App.SessionSettings.MissionId > 0)
            {
                folder = Launchpad.GALVADOR.App.SessionSettings.MissionFolder;
                errorLog = "mission.log";
            }
            else if (!String.IsNullOrEmpty(Launchpad.GALVADOR.App.SessionUser.OperatorCode))
            {
                // Lower-cased, so operator code "AB1" writes to "ab1_user.log".
                errorLog = (Launchpad.GALVADOR.App.SessionUser.OperatorCode + "_user.log").ToLower();
            }
            else
            {
                errorLog = "app.log";
            }
            await LogLocal(folder, errorLog, logText);
        }

        /// <summary>
        /// Logs a string to a local log file, writing the string to a new line in the log file
        /// </summary>
        /// <param name="subFolder"></param>
        /// <param name="fileName"></param>
        /// <param name="logText"></param>
        private static async Task LogLocal(string subFolder, string fileName, string logText)
        {

            // Build our URL
            string filePath = GetFolderPath(subFolder, fileName);

            FileInfo logFile = new FileInfo(filePath);
            // A newline is written only before entries in an existing file, so a new file does not
            // start with a blank line.
            string logPadding = logFile.Exists ? System.Environment.NewLine : "";
            // Check file size, roll it over if > 1MB
            if (logFile.Exists && (logFile.Length > 1048576))
            {
                string rolledFile = filePath.Replace(".log", "1.log");
                if (File.Exists(rolledFile))
                    File.Delete(rolledFile);
                logFile.MoveTo(rolledFile);
                logPadding = "";
            }
            // UTC timestamp to hundredths of a second, prefixed with the newline padding.
            string logDateTime = logPadding + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ff");




            logText = logDateTime + ": " + logText;

            logText = logText.Replace("Jordan", "[User]");
            await WriteTextToFileAsync(subFolder, fileName, logText, true);
        }
    }
}
