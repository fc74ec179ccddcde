/*
 * Reads named values from the application's appSettings section, returning an empty string for any
 * key that is absent.
 */
using System;
using System.Configuration;

namespace OBNOVO
{
    public static class ApplicationSettingsHelper
    {
        public static string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key] != null ? ConfigurationManager.AppSettings[key].ToString() : "";
        }

        public static OBNOVO.SoftwareProductTargets SoftwareProductTarget
        {
            get
            {
                // Enum.TryParse is case-sensitive here, and it also accepts a numeric string even
                // when no member has that value.
                SoftwareProductTargets target;

                // A setting that is absent or not a valid name falls back to BRANELOR.
                if (ConfigurationManager.AppSettings["productTarget"] == null)
                {
                    return SoftwareProductTargets.BRANELOR;
                }
                else if (Enum.TryParse(GetSetting("productTarget"), out target))
                {
                    return target;
                }
                else
                {
                    return SoftwareProductTargets.BRANELOR;
                }
            }
        }

        /// <summary>
        /// These values come straight from GetSetting, so a missing key yields an empty string
        /// rather than null.
        /// </summary>
        public static string ApplicationName => GetSetting("applicationName");

        public static string ProductTargetPrefix => GetSetting("binaryNamePrefix");

        public static string ProductTargetFileExtension => GetSetting("binaryExtension");

        public static string applicationIcon => GetSetting("appIcon");
    }
}
