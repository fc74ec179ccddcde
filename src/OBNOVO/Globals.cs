using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Application-wide state and folders shared by the main window, the configuration form and the
    /// device code.
    /// </summary>
    public static class Globals
    {
        private const string UpdateServer = "https://updates.example/";

        public static GALLATRO.CANLib.CANLib CANLib { get; set; }

        public static bool configLocked;
        /// <summary>SHA-256 hex of the lock password, or null when the configuration has none.</summary>
        public static string password;
        /// <summary>Master hash that unlocks any configuration. Not set in this build.</summary>
        public static string adminPassword = null;
        /// <summary>File version written by the exporter (3 carries the password).</summary>
        public const int OutPutFileVersion = 3;
        public static List<string> mruUpdateList = new List<string>();

        public static event EventHandler UserLevelChanged;
        private static UserLevels userLevel = UserLevels.Advanced;
        public static UserLevels selUserLevel
        {
            get { return userLevel; }
            set
            {
                userLevel = value;
                UserLevelChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>The program's folder, which holds the shipped Files folder.</summary>
        public static string GetApplicationDirectory() => AppDomain.CurrentDomain.BaseDirectory;

        private static string workingDirectory = Directory.GetCurrentDirectory();
        public static void SetWorkingDirectory()
        {
            workingDirectory = GetApplicationDirectory();
            Directory.SetCurrentDirectory(workingDirectory);
        }
        public static string getWorkingDirectory() => workingDirectory;

        private static string Existing(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        public static string getAppDataDirectory() =>
            Existing(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "MCSNXCONFIG"));

        /// <summary>Name of the folder under the executable's Files folder that ships this product's files.</summary>
        public static string GetFilesSubDirectoryName() => ApplicationSettingsHelper.ProductTargetPrefix;

        /// <summary>The writable copy of the shipped Files folder.</summary>
        public static string GetFilesDirectoryPath() => Path.Combine(getAppDataDirectory(), "Files");

        public static string GetFirmwareDirectory() => Existing(Path.Combine(GetFilesDirectoryPath(), "firmware"));
        public static string GetAudioPlayDirectory() => Existing(Path.Combine(GetFilesDirectoryPath(), "audio"));
        public static string GetSirenPlayDirectory() => Existing(Path.Combine(GetFilesDirectoryPath(), "siren"));
        public static string GetNXIconsDirectory() => Existing(Path.Combine(GetFilesDirectoryPath(), "icons", "PTSIcons"));
        public static string getZipDirectory() => Existing(Path.Combine(getAppDataDirectory(), "ZIP"));
        public static string getTempDir() => Path.GetTempPath();
        public static string getDownloadReportFile() => Path.Combine(getAppDataDirectory(), "DownloadReport.csv");

        private static string ProductFolderURL => UpdateServer + (ApplicationSettingsHelper.SoftwareProductTarget == SoftwareProductTargets.WDC ? "wdcnx" : "mcsnx");
        public static string GetFirmwareDirectoryURL() => ProductFolderURL + "-firmware/";
        public static string GetAudioDirectoryURL() => ProductFolderURL + "-audio/";
        public static string GetSirenDirectoryURL() => ProductFolderURL + "-siren/";
        public static string GetNXIconDirectoryURL() => ProductFolderURL + "-icons/";

        public static string GetThisVersion() => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>True when version a is newer than version b.</summary>
        public static bool CompareVersions(string a, string b)
        {
            Version va, vb;
            if (!Version.TryParse(a, out va)) return false;
            if (!Version.TryParse(b, out vb)) return true;
            return va > vb;
        }

        public static Icon GetAppIcon()
        {
            try
            {
                string icon = Path.Combine(GetApplicationDirectory(), ApplicationSettingsHelper.applicationIcon);
                if (File.Exists(icon)) return new Icon(icon);
                return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch (Exception)
            {
                return SystemIcons.Application;
            }
        }
    }
}
