using Newtonsoft.Json;
using OBNOVO;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System;
using SevenZip.Compression.LZMA;

namespace OBNOVO
{
    public class LoggingModulesData
    {
        public int ModuleID { get; set; }
        public int ParentID { get; set; }
        public int ModuleTypeNo { get; set; }
        public int ModuleMode { get; set; }
        public string ModuleFriendlyName { get; set; }
        public string ModuleTypeName { get; set; }
        public string ModuleModeName { get; set; }
        public string ModulePath { get; set; }
        public List<DeviceIO> ioData { get; set; } 
        public List<Config> Settings { get; set; }
        public List<Config> Configs { get; set; }
    }
    public static class LoggingModules

    {
        
        public static List<LoggingModulesData> LoggingModulesList { get; set; }
        /// <summary>
        /// CreateLoggingModulesList(ModuleCollection modules)
        /// Creates a list of objects, LoggingModulesList, containing the Modules that require data logging
        /// </summary>
        /// <param name="modules">
        /// ModuleCollection Object
        /// </param>
        /// <returns>
        /// Bool
        /// True >> LoggingModulesList has been populated
        /// </returns>
        private static bool CreateLoggingModulesList(ModuleCollection modules)
        {
            // The shared static list is replaced on every call, so any earlier result is dropped
            // and concurrent callers would overwrite each other.
            LoggingModulesList = new List<LoggingModulesData>();

            foreach (Module module in modules)
            {
                // Modules of type 16, 6 or 11 are logged together with their IO details. ParentID
                // 65535, the largest unsigned 16-bit value, marks a module with no parent.
                if (
                    module.moduleType == 16 || //Input Module
                    module.moduleType == 6 || //"FP_IO_24DI" 
                    module.moduleType == 11 //"Integrated I/O" 
                    ) 
                {
                    /* Modules_IO that can log */
                    /* object declaration */
                    LoggingModulesData LoggingModule = new LoggingModulesData
                    {
                        ioData = module.ioDetails,
                        ModuleFriendlyName = GetFriendlyNameFromModule(module),
                        ModuleID = module.ID,
                        ParentID = module.ParentModule == null ? 65535 : module.ParentModule.ID,
                        ModuleMode = module.moduleModeNum,
                        ModuleModeName = module.moduleModeName,
                        ModuleTypeName = module.moduleName,
                        ModuleTypeNo = module.moduleType,
                        Settings = module.Settings,
                        Configs = module.Configs,
                        ModulePath = GetModulePath(module, modules),
                        
                    };
                    LoggingModulesList.Add(LoggingModule); 
                }
                // This check is independent of the one above, so a type 16, 6 or 11 module that
                // also has loggingModule == 1 is added twice: once with ioData and once with
                // ioData null.
                if (module.loggingModule == 1 ) 
                {
                    /* Nodes that can log */
                    /* object declaration */
                    LoggingModulesData LoggingModule = new LoggingModulesData
                    {
                        ioData = null,
                        ModuleFriendlyName = GetFriendlyNameFromModule(module),
                        ModuleID = module.ID,
                        ParentID = module.ParentModule == null ? 65535 : module.ParentModule.ID,
                        ModuleMode = module.moduleModeNum,
                        ModuleModeName = module.moduleModeName,
                        ModuleTypeName = module.moduleName,
                        ModuleTypeNo = module.moduleType,
                        Settings = module.Settings,
                        Configs = module.Configs,
                        ModulePath = GetModulePath(module, modules),
                        
                    };
                    LoggingModulesList.Add(LoggingModule);
                }

            }
            // Returns true on every path. Failures come out only as exceptions thrown by the
            // helpers.
            return true;
        }

        /// <summary>
        /// GetZippedLoggingModules(ModuleCollection modules, string fileName)
        /// Creates a compressed byte[] containing the required Module data and writes the required data to a json file specified in the function parameters
        /// </summary>
        /// <param name="modules">
        /// ModuleCollection Object
        /// </param>
        /// <param name="fileName">
        /// File name data to be stored in
        /// </param>
        /// <returns>
        /// byte[] containing compressed data
        /// </returns>
        public static byte[] GetZippedLoggingModules(ModuleCollection modules, string fileName)
        {
            // The indented JSON written to the file is for diagnostics, while the compact JSON is
            // what gets compressed and returned.
            if (CreateLoggingModulesList(modules))
            {

                // THIS CREATES A JSON .file with the modules that we want to log [Still keeping for diagnostic file & potential future use]
                var txt = JsonConvert.SerializeObject(LoggingModulesList, Formatting.Indented).Trim();
                // The old file is deleted before the write. If the write then fails, no file is
                // left, the error is only shown in a message box, and the compressed bytes are
                // still returned.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                try
                {
                    File.WriteAllText(fileName, txt);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
                // Unindented serialization puts the JSON on one line without line breaks, which
                // keeps the compressed payload smaller.
                var jsonToCompress = JsonConvert.SerializeObject(LoggingModulesList); //this line removes the carriage return characters.
                // ASCII encoding replaces every non-ASCII character, for example in friendly
                // names, with '?'.
                return SevenZipHelper.Compress(Encoding.ASCII.GetBytes(jsonToCompress));
            }
            else
            {
                MessageBox.Show("Error","Unable to create LoggingModulesList", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new byte[0];
            }
        }
        private static string GetModulePath(Module module, ModuleCollection modules)
        {
            // Type 6 modules use moduleName. Every other module uses its "Name" setting, or an
            // empty name when it has none.
            string moduleName=module.moduleType==6 ? module.moduleName : module.Settings.Find(x => x.name == "Name")?.value;
            string ParentModuleName = "";
            string ParentsParentModuleName = "";
            string ParentsParentsParentModuleName = "";
            if (module.ParentModule != null)
            {
                Module ParentModule = module.ParentModule;
                // If an ancestor has no Settings or no "Name" entry, the null-conditionals give an
                // empty name and only "/" is added. Example: great-grandparent "Rack1",
                // grandparent "Node2", parent "Card3", module "In4" gives "Rack1/Node2/Card3/In4".
                // Ancestors above the third level are left out.
                ParentModuleName = ParentModule.Settings?.Find(x => x?.name == "Name")?.value + "/";
                if (ParentModule.moduleType==6)
                {
                    ParentModuleName = ParentModule.moduleName + "/";
                }
                if (ParentModule.ParentModule != null)
                {
                   Module ParentsParentModule = ParentModule.ParentModule;
                    ParentsParentModuleName = ParentsParentModule.Settings?.Find(x => x?.name == "Name")?.value + "/";
                    if (ParentsParentModule.moduleType==6)
                    {
                        ParentsParentModuleName = ParentsParentModule.moduleName + "/";
                    }
                    if (ParentsParentModule.ParentModule != null)
                    {
                        Module ParentsParentsParentModule = ParentsParentModule.ParentModule;
                        ParentsParentsParentModuleName = ParentsParentsParentModule.Settings?.Find(x => x?.name == "Name")?.value + "/";
                        if (ParentsParentsParentModule.moduleType==6)
                        {
                            ParentsParentsParentModuleName = ParentsParentsParentModule.moduleName + "/";
                        }
                    }
                   
                }
            }
            
            return ParentsParentsParentModuleName + ParentsParentModuleName + ParentModuleName + moduleName;
        }
        private static string GetFriendlyNameFromModule(Module module) //checks if the setting name is 'Name', same as the logging module name
        {
            // The first "Name" setting wins. A null Settings list throws here.
            foreach (Config setting in module.Settings)
            {
                if (setting.name == "Name")
                {
                    return(setting.value);
                }
            }
            return "";
        }
    }
}
