/*
 * Loads module descriptors into one shared static list and answers lookups against it.
 * LoadAssetList reads a key=value text file and resolves each value through
 * JsonOperations.GetOriginalModuleObject. It copies the module's fields into an entry and stores
 * the module, re-serialized as indented JSON, in that entry's value. The getters search the list
 * with Find and turn stored JSON back into modules through the same JsonOperations call. Entries
 * order and compare only by displayOrder, so every sorted result comes out in displayOrder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OBNOVO
{
    public static class TextAsset
    {
        /// <summary>
        /// Shared by every lookup below and filled only by LoadAssetList, which appends without
        /// clearing, so a second load adds a second copy of each entry.
        /// </summary>
        public static List<TextAssetEntry> textAsset = new List<TextAssetEntry>();

        /// <summary>
        /// Ordering, equality and hashing all look only at displayOrder. List.Sort therefore orders
        /// by it, and List.Contains or IndexOf treat two different modules with the same
        /// displayOrder as the same entry.
        /// </summary>
        public class TextAssetEntry : IEquatable<TextAssetEntry>, IComparable<TextAssetEntry>
        {
            public string ModuleTree { get; set; }
            public int moduleTreeVisible { get; set; }
            public string moduleName { get; set; }
            public int moduleModeNum { get; set; }
            public string moduleDefaultName { get; set; }
            public string moduleModeName { get; set; }
            public int moduleClassNum { get; set; }
            public int preload { get; set; }
            public int postloadTrigger { get; set; }
            public string moduleClassName { get; set; }
            public int moduleType { get; set; }
            public string icon { get; set; }
            /// <summary>
            /// key is the text left of '=' in the list file, trimmed.
            /// </summary>
            public string key { get; set; }
            /// <summary>
            /// This starts as the trimmed text right of '='. Once the module loads, it is replaced
            /// by the module's indented JSON.
            /// </summary>
            public string value { get; set; }
            public int displayOrder { get; set; }

            /// <summary>
            /// A null or non-entry object is never equal; an entry goes to the typed overload,
            /// which compares displayOrder.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                TextAssetEntry asObj = obj as TextAssetEntry;
                if (asObj == null) return false;
                else return Equals(asObj);
            }

            public int CompareTo(TextAssetEntry compareAsset)
            {
                // A null value means that this object is greater.
                if (compareAsset == null)
                    return 1;
                else
                    return this.displayOrder.CompareTo(compareAsset.displayOrder);
            }

            /// <summary>
            /// This agrees with Equals: entries with equal displayOrder get equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                return displayOrder;
            }
            public bool Equals(TextAssetEntry other)
            {
                if (other == null) return false;
                return (this.displayOrder.Equals(other.displayOrder));
            }
        }

        /// <summary>
        /// With triggerModule 0, "Preload" selects entries whose preload is 1; any other Category,
        /// including "Postload", selects preload 0. With any other triggerModule, Category is
        /// ignored and entries with postloadTrigger 1 are returned. Example: Category "Preload",
        /// triggerModule 0, preload values {1,0,1} returns the first and third entries.
        /// </summary>
        public static List<TextAssetEntry> GetAssetsByCategory(string Category, int triggerModule)
        {
            int in_preload = 0;
            List<TextAssetEntry> l = new List<TextAssetEntry>();
            if (Category == "Preload"){
                in_preload = 1;
            }
            if (Category == "Postload"){
                in_preload = 0;
            }
            foreach (TextAssetEntry x in textAsset)
            {
                if (triggerModule == 0)
                {
                    if (x.preload == in_preload)
                    {
                        l.Add(x);
                    }
                }
                else
                {
                    if (x.postloadTrigger == 1)
                    {
                        l.Add(x);
                    }
                }
            }
            // The sort goes through CompareTo, so results are in ascending displayOrder; List.Sort
            // is not stable, so entries with equal displayOrder may come back in any order.
            l.Sort();
            return l;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on moduleClassName; the result is sorted by
        /// displayOrder.
        /// </summary>
        public static List<TextAssetEntry> GetAssetsByClass(string Class)
        {
            List<TextAssetEntry> l = new List<TextAssetEntry>();
            foreach (TextAssetEntry x in textAsset)
            {
                if (x.moduleClassName == Class)
                {
                    l.Add(x);
                }
            }
            l.Sort();
            return l;
        }

        /// <summary>
        /// Returns the name of the first entry in load order with that moduleType.
        /// </summary>
        public static string GetModuleTypeNameFromTypeNumber(int num)
        {
            TextAssetEntry entry = textAsset.Find(x => x.moduleType == num);
            return entry.moduleName;
        }

        public static string GetModuleTypeNameFromClassNumber(int num)
        {
            // moduleClassNum stays 0 for entries whose class name did not parse as
            // ModuleClassEnum, so num 0 can match those entries.
            TextAssetEntry entry = textAsset.Find(x => x.moduleClassNum == num);
            return entry.moduleName;
        }

        public static string GetModuleClassNameFromClassNumber(int num)
        {
            TextAssetEntry entry = textAsset.Find(x => x.moduleClassNum == num);
            return entry.moduleClassName;
        }

        public static string GetTagTypeFromModuleType(int moduleType)
        {
            TextAssetEntry entry = textAsset.Find(x => x.moduleType == moduleType);
            // Returns the first '|'-separated segment of ModuleTree; for example, "Tag|Sub|Leaf"
            // gives "Tag".
            string[] fields = entry.ModuleTree.Split('|');
            if (fields.Length > 0)
                return fields[0];
            return "";
        }

        public static void LoadAssetList(bool IsSocketServer = false)
        {

            try
            {
                String line;

                // When IsSocketServer is true, the path gets a leading "SettingsChangeClasses"
                // segment. Path.Combine drops the earlier segments if a later one is rooted, so
                // this prefix only applies when the files directory path is relative.
                String file = IsSocketServer == false ? Path.Combine(Globals.GetFilesDirectoryPath(), "json", "jsonres.txt") : Path.Combine("SettingsChangeClasses", Globals.GetFilesDirectoryPath(), "json", "jsonres.txt");
                String file1 = System.IO.Path.Combine(Globals.GetApplicationDirectory(), file);
                // Application.Exit does not stop this method, so the reader below still runs on
                // the missing file. Its FileNotFoundException is an IOException and is handled by
                // the catch at the end.
                if (!System.IO.File.Exists(file1))
                {
                    System.Windows.Forms.MessageBox.Show("Could not locate module destriptors in " + file1, "Error on Startup", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    System.Windows.Forms.Application.Exit();
                }
                var jsonres = new System.IO.StreamReader(file1);
                while ((line = jsonres.ReadLine()) != null)
                {
                    // Splits on every '=' but uses only the first two pieces; "Mod = a = b" gives
                    // key "Mod" and value "a".
                    string[] split_line = line.Split('=');
                    if (split_line.Length < 2) continue;
                    TextAssetEntry tae = new TextAssetEntry() { key = split_line[0].ToString().Trim(), value = split_line[1].ToString().Trim() };
                    // Keys containing SYSTEM or DUMMY, in any letter case, are skipped.
                    if (tae.key.ToUpper().Contains("SYSTEM")) continue;
                    if (tae.key.ToUpper().Contains("DUMMY")) continue;

                    string result; string jsonFileName;
                    JSONModule mod = JsonOperations.GetOriginalModuleObject(tae.value, out result, out jsonFileName);
                    // A non-empty result means the module could not be resolved, and that line is
                    // skipped with no message.
                    if (result.Length == 0)
                    {
                        tae.icon = mod.moduleIcon;
                        tae.ModuleTree = mod.moduleTree;
                        tae.moduleTreeVisible = mod.moduleTreeVisible;
                        tae.moduleName = mod.moduleName;
                        tae.moduleModeName = mod.moduleModeName;
                        tae.moduleModeNum = mod.moduleModeNum;
                        tae.moduleType = mod.moduleType;
                        tae.moduleClassName = mod.moduleClassName;
                        ModuleClassEnum in_moduleClass;
                        // If the class name is not a ModuleClassEnum member, moduleClassNum keeps
                        // its default of 0.
                        if (Enum.TryParse(mod.moduleClassName, out in_moduleClass))
                        {
                            tae.moduleClassNum = (int)in_moduleClass;
                        }
                        tae.displayOrder = mod.displayOrder;
                        tae.preload = mod.preload;
                        tae.postloadTrigger = mod.postloadTrigger;
                        // The default name is the mode name when one exists; an empty mode name
                        // falls back to the module name.
                        if (mod.moduleModeName.Length > 0)
                        {
                            tae.moduleDefaultName = mod.moduleModeName;
                        }
                        else
                        {
                            tae.moduleDefaultName = mod.moduleName;
                        }
                        // From here on, value holds JSON, and GetModuleByModuleTypeAndMode,
                        // GetModuleByModuleClassName and GetAllModules pass it back into
                        // GetOriginalModuleObject.
                        tae.value = Newtonsoft.Json.JsonConvert.SerializeObject(mod, Newtonsoft.Json.Formatting.Indented);
                        textAsset.Add(tae);

                    }
                }
                jsonres.Close();
            }
            catch (System.IO.IOException e)
            {
                // Only IOException is handled here; any other exception from reading or parsing
                // propagates to the caller.
                System.Windows.Forms.MessageBox.Show(e.Message, "Error on startup", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                Logging.WriteLogAsync(e, 2);
            }
        }

        /// <summary>
        /// Returns the first entry matching both type and mode, or null when none matches. The
        /// parse result text is discarded.
        /// </summary>
        public static JSONModule GetModuleByModuleTypeAndMode(int moduleType, int moduleMode)
        {
            TextAssetEntry mod = textAsset.Find(x => x.moduleType == moduleType && x.moduleModeNum == moduleMode);
            if (mod == null) return null;
            string result; string jsonFileName;
            return JsonOperations.GetOriginalModuleObject(mod.value, out result, out jsonFileName);
        }
        public static JSONModule GetModuleByModuleClassName(ModuleClassEnum className)
        {
            // Matches the enum member's name against the stored class name string.
            TextAssetEntry mod = textAsset.Find(x => x.moduleClassName == className.ToString());
            if (mod == null) return null;
            string result; string jsonFileName;
            return JsonOperations.GetOriginalModuleObject(mod.value, out result, out jsonFileName);
        }
        /// <summary>
        /// Returns one module per entry in list order by re-parsing each stored JSON. Parse result
        /// texts are ignored, so an element is whatever the parse returned, even on failure.
        /// </summary>
        public static IEnumerable<JSONModule> GetAllModules()
        {
            JSONModule[] modules = new JSONModule[textAsset.Count];
            for (int i = 0; i < textAsset.Count; i++)
            {
                string result; string jsonFileName;
                modules[i] = JsonOperations.GetOriginalModuleObject(textAsset[i].value, out result, out jsonFileName);
            }
            return modules;
        }

        public static string GetAssetByModuleTYpe(int type)
        {
            // After loading, this returns the stored indented JSON, not the raw right-hand side of
            // the list file.
            TextAssetEntry tae_entry = textAsset.Find(x => x.moduleType == type);
            return tae_entry.value;
        }
        public static string GetAssetByKey(string key)
        {
            // Whitespace around both the stored key and the argument is ignored when matching.
            TextAssetEntry entry = textAsset.Find(x => x.key.Trim() == key.Trim());
            return entry.value;
        }

    }
}
