using System;
using System.Collections.Generic;
using System.Linq;

namespace OBNOVO
{
    /// <summary>
    /// Utility class to handle tooltip generation for JSON-based modules
    /// </summary>
    static class ToolTipHelper
    {
        /// <summary>
        /// Generate tooltip for JSON module (from modeHelp)
        /// </summary>
        public static string JSONNodeToolTip(JSONModule module)
        {
            return GetToolTipText(module.moduleModeHelp);
        }

        /// <summary>
        /// Generate tooltip for legacy module (from moduleModeHelp and ioDetails)
        /// </summary>
        public static string ModuleNodeToolTip(Module module)
        {
            string helpText = $"{module.moduleName}: {module.moduleModeName}";

            // Get additional help from ioDetails
            if (module.ParentModule?.ioDetails != null)
            {
               var ios =  module.ParentModule.ioDetails.Where(x => x.moduleType == module.moduleType && x.moduleMode == module.moduleModeNum);

                // Where never returns null, so this check is always true; an empty match is
                // handled by FirstOrDefault below.
                if ( ios != null)
                {
                    var io = ios.FirstOrDefault(x=> x.hardwareIndex == module.hardwareIndex);

                    if (io != null)
                    {
                        helpText += $"\r\nFunction: {io.name}";
                        helpText += $"\r\nPinout: {GetToolTipText(io.help)}";
                    }
                }
            }

            return helpText;
        }

        /// <summary>
        /// Parse tooltip text by removing URLs and formatting
        /// </summary>
        public static string GetToolTipText(string tooltip)
        {
            if (string.IsNullOrEmpty(tooltip)) return "";

            if (tooltip.Contains("|"))
            {
                string[] parts = tooltip.Split('|');
                if (parts.Length == 0) return "";
                // With "a|b" this returns "b", and with "a|b|c" it returns "c"; a single part
                // never occurs because the input contains '|'.
                return parts.Length == 2 ? parts[1] : parts[2];
            }

            return tooltip;
        }

        /// <summary>
        /// Extract URL from tooltip text
        /// </summary>
        public static string GetToolTipURL(string tooltip)
        {
            if (string.IsNullOrEmpty(tooltip)) return "";

            if (tooltip.Contains("|"))
            {
                string[] parts = tooltip.Split('|');
                if (parts.Length == 0) return "";
                // The second part is taken as the URL whatever the number of parts.
                return parts[1];
            }
            return "";
        }

        /// <summary>
        /// Replace @REF references in tooltip with actual setting names
        /// </summary>
        /// <param name="tooltip">Original tooltip text</param>
        /// <param name="module">Module containing the settings</param>
        /// <returns>Tooltip with @REF references replaced</returns>
        public static string ReplaceToolTipSettingReferences(string tooltip, Module module)
        {
            // Validate inputs
            if (string.IsNullOrEmpty(tooltip))
                return "";

            // Convert to uppercase for searching (but we'll preserve original case for replacement)
            string tooltipUpper = tooltip.ToUpper();
            // Searching runs on an upper-cased copy so "@ref" matches too, while replacements are
            // made in the original text. The two strings stay the same length as long as ToUpper
            // does not change lengths.
            int startIndex = tooltipUpper.IndexOf("@REF");

            while (startIndex >= 0)
            {
                // Get the full reference string (e.g., "@REF123" or "@REF21")
                string fullReference = tooltipUpper.Substring(startIndex).Split(' ')[0];

                int lengthToRemove = fullReference.Length;
                string referenceID = fullReference.Replace("@REF", "");

                int settingID = 255;
                // A failed parse sets settingID to 0, not 255, so "@REFx" is looked up as ID 0.
                int.TryParse(referenceID, out settingID);

                // Find the setting/config
                Config config = module.Settings.FirstOrDefault(x => x.ID == settingID)
                    ?? module.Configs.FirstOrDefault(x => x.ID == settingID);

                // Skipping past the inserted name stops a name that itself contains "@REF" from
                // being expanded again. An unmatched reference is skipped and left as written.
                int skipLength = lengthToRemove;
                if (config != null)
                {
                    tooltip = tooltip.Remove(startIndex, lengthToRemove);
                    tooltip = tooltip.Insert(startIndex, config.name);
                    tooltipUpper = tooltip.ToUpper();
                    skipLength = config.name.Length;
                }

                startIndex = tooltipUpper.IndexOf("@REF", startIndex + skipLength);
            }

            return tooltip;
        }
    }
}
