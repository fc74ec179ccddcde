using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace OBNOVO
{
    /// <summary>
    /// User preferences held as key/value strings in memory and written to preferences.json under
    /// the common application data folder. Every change rewrites the whole file.
    /// </summary>
    class Preferences
    {
        // If you need additional preference properties, copy the below and change the names accordingly for your preferences

        public static bool Debug { get
            {
                string configValue = GetPreferenceValue("Debug");
                if (string.IsNullOrEmpty(configValue)) { return false; } //the  config value doesn't exist or is empty, return false
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { if (intvalue > 0) { return true; } else { return false; } }
                return false;
            } 
            set { WritePreferenceValue("Debug", value ? "1" : "0"); } 
        }

        /// <summary>
        /// A missing or unparsable value here means true, unlike Debug.
        /// </summary>
        public static bool CheckUpdates { 
            get
            {
                string configValue = GetPreferenceValue("CheckUpdates");
                if (string.IsNullOrEmpty(configValue)) { return true; } //the  config value doesn't exist or is empty, return true by default
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { if (intvalue > 0) { return true; } else { return false; } }
                return true;
            } 
            set { WritePreferenceValue("CheckUpdates", value ? "1" : "0"); }
        }

        public static bool CheckCanUpdates
        {
            get
            {
                string configValue = GetPreferenceValue("CheckCanUpdates");
                if (string.IsNullOrEmpty(configValue)) { return true; } //the  config value doesn't exist or is empty, return true by default
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { if (intvalue > 0) { return true; } else { return false; } }
                return true;
            }
            set { WritePreferenceValue("CheckCanUpdates", value ? "1" : "0"); }
        }

        public static bool BackupConfigs
        {
            get
            {
                string configValue = GetPreferenceValue("BackupConfigs");
                if (string.IsNullOrEmpty(configValue)) { return false; } //the  config value doesn't exist or is empty, return false by default
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { if (intvalue > 0) { return true; } else { return false; } }
                return false;
            }
            set { WritePreferenceValue("BackupConfigs", value ? "1" : "0"); }
        }

        public static bool EnableDiagnosticButtonCreator
        {
            get
            {
                string configValue = GetPreferenceValue("EnableDiagnosticButtonCreator");
                if (string.IsNullOrEmpty(configValue)) { return false; } //the  config value doesn't exist or is empty, return default
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { if (intvalue > 0) { return true; } else { return false; } }
                return false;
            }
            set { WritePreferenceValue("EnableDiagnosticButtonCreator", value ? "1" : "0"); }
        }

        public static string ReleaseVersion
        {
            get
            {
                string configValue = GetPreferenceValue("ReleaseVersion");
                if (string.IsNullOrEmpty(configValue)) { return "0"; }
                return configValue;
            }
            set { WritePreferenceValue("ReleaseVersion", value.ToString()); }
        }

        public static int CheckUserlevel
        {
            get
            {
                // The stored key is "Userlevel", not the property name. int.Parse throws on any
                // non-numeric text, unlike the flag getters.
                string configValue = GetPreferenceValue("Userlevel");
                if (string.IsNullOrEmpty(configValue)) { return 0; } //the  config value doesn't exist or is empty, return lowest security level
                return int.Parse(configValue);
            }
            set { WritePreferenceValue("Userlevel", value.ToString()); }
        }

        /// <summary>
        /// Stored as UTC ticks. A tick count outside DateTime's range makes the constructor throw,
        /// and that gives null. Setting null stores an empty string, which also reads back as null.
        /// </summary>
        public static DateTime? LastCanLibUpdateTime
        {
            get
            {
                string configValue = GetPreferenceValue("LastCanLibUpdateTime");
                if (string.IsNullOrEmpty(configValue)) return null;
                if (long.TryParse(configValue, out long ticks))
                {
                    try
                    {
                        return new DateTime(ticks, DateTimeKind.Utc);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
            set
            {
                string ticksStr = value.HasValue ? value.Value.Ticks.ToString() : string.Empty;
                WritePreferenceValue("LastCanLibUpdateTime", ticksStr);
            }
        }

        public static int ModulesPanelSplitterDistance
        {
            get
            {
                string configValue = GetPreferenceValue("ModulesPanelSplitterDistance");
                // -1 means no saved distance.
                if (string.IsNullOrEmpty(configValue)) { return -1; } //value not set
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { return intvalue; }
                return -1;
            }
            set { WritePreferenceValue("ModulesPanelSplitterDistance", value.ToString()); }
        }

        public static int SettingsViewSplitterDistance
        {
            get
            {
                string configValue = GetPreferenceValue("SettingsViewSplitterDistance");
                if (string.IsNullOrEmpty(configValue)) { return -1; } //value not set
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { return intvalue; }
                return -1;
            }
            set { WritePreferenceValue("SettingsViewSplitterDistance", value.ToString()); }
        }

        public static bool AutoSizeModulesPanel
        {
            get
            {
                string configValue = GetPreferenceValue("AutoSizeModulesPanel");
                if (string.IsNullOrEmpty(configValue)) { return true; } //the  config value doesn't exist or is empty, return true by default
                if (int.TryParse(configValue, out int intvalue))  // if it's an int type, just compare it to int
                { if (intvalue > 0) { return true; } else { return false; } }
                return true;
            }
            set { WritePreferenceValue("AutoSizeModulesPanel", value ? "1" : "0"); }
        }

        // No future config changes are required below this line

        private static List<PreferenceEntry> PreferenceList = new List<PreferenceEntry>();
        private static string CommonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        /// <summary>
        /// Each product prefix has its own folder, so different application builds keep separate
        /// preference files.
        /// </summary>
        private static string BinaryNamePrefix = ApplicationSettingsHelper.ProductTargetPrefix; //keep each app type default separate.
        private static string filename = Path.Combine(CommonAppData, BinaryNamePrefix, "preferences.json");


        // Internal Stuff Below

        private static void CreateDirectory()
        {
            if (!Directory.Exists(Path.Combine(CommonAppData, BinaryNamePrefix)))
            {
                Directory.CreateDirectory(Path.Combine(CommonAppData, BinaryNamePrefix));
            }
        }

        private static string GetPreferenceValue(string Key)
        {
            // A key is found only when it matches exactly, including case.
            if (PreferenceList.Any(x => x.Key == Key)) { return PreferenceList.Find(x => x.Key == Key).Value; }
            return null;
        }
        private static void WritePreferenceValue(string Key, string Value)
        {
            int ind = PreferenceList.FindIndex(ind => ind.Key.Equals(Key));
            if (ind > -1) //found an existing configuration key
            {
                // A write of the same value does not touch the file.
                if (PreferenceList[ind].Value != Value)
                {
                    PreferenceList[ind].Value = Value;
                    SavePreferencesToFile();
                }
            }
            else { CreateNewPreferenceEntry(Key, Value); }

        }

        private static void SavePreferencesToFile()
        {
            CreateDirectory();
            string toOutput = JsonConvert.SerializeObject(PreferenceList);
            System.IO.File.WriteAllText(filename, toOutput);
        }
        /// <summary>
        /// This is only reached for a key that is not yet in the list. The index check repeats that
        /// test before adding.
        /// </summary>
        private static void CreateNewPreferenceEntry(string Key, string Value)
        {
            CreateDirectory();
            if (PreferenceList.FindIndex(ind => ind.Key.Equals(Key)) == -1) //if configuration key doesn't exist
            {
                PreferenceEntry newItem = new PreferenceEntry
                {
                    Key = Key,
                    Value = Value
                };
                PreferenceList.Add(newItem);
                SavePreferencesToFile();

            }
        }

        /// <summary>
        /// This must run before the getters return stored values, because until then the list is
        /// empty and every getter gives its default. A missing file is created empty. An empty file
        /// leaves the list empty.
        /// </summary>
        public static void ReadPreferencesIntoList()
        {
            CreateDirectory();
            PreferenceList.Clear();
            if (System.IO.File.Exists(filename))
            {
                string input = System.IO.File.ReadAllText(filename);
                if (!string.IsNullOrEmpty(input))
                {
                    // A JSON null would leave PreferenceList null, and later lookups would then
                    // throw.
                    PreferenceList = JsonConvert.DeserializeObject<List<PreferenceEntry>>(input);
                }
            }
            else
            {
                System.IO.File.Create(filename).Dispose();
            }
        }

        public class PreferenceEntry
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }
}
