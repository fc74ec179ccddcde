using System.Collections.Generic;

namespace OBNOVO
{
    /// <summary>
    /// A module definition as read from the JSON files (and the clipboard format).
    /// </summary>
    public class JSONModule
    {
        public string moduleName { get; set; }
        public int moduleType { get; set; }
        public int moduleModeNum { get; set; }
        public string moduleModeName { get; set; }
        public string moduleClassName { get; set; }
        public string moduleModeHelp { get; set; }
        public string moduleIcon { get; set; }
        /// <summary>Palette category path, levels split by '|'.</summary>
        public string moduleTree { get; set; }
        /// <summary>0 and 2 keep the definition out of the palette.</summary>
        public int moduleTreeVisible { get; set; }
        public int displayOrder { get; set; }
        public int preload { get; set; }
        public int postloadTrigger { get; set; }
        public int id { get; set; } = ModuleInfo.ID_NOT_SET;
        public int parent { get; set; } = ModuleInfo.ID_NOT_SET;
        public int userLevel { get; set; }
        public int moduleVersion { get; set; }
        public int loggingModule { get; set; }
        public int canInterface { get; set; }
        public int linkGroup { get; set; }
        public List<int> logTypes { get; set; }
        public List<DeviceIO> ioDetails { get; set; }
        public List<ModuleLimits> moduleLimits { get; set; }
        public List<ModuleConnection> moduleConnections { get; set; }
        public List<ModuleConnection> existingModuleConnections { get; set; }
        public List<ButtonDetails> buttonDetails { get; set; }
        public List<ContextMenuItem> contextMenuItems { get; set; }
        public List<VisConditions> visConditions { get; set; }
        public List<outputCombinations> outputCombinations { get; set; }
        public List<JSONConfig> Settings { get; set; }
        public List<JSONConfig> Configs { get; set; }
    }

    /// <summary>
    /// A setting in a module definition. Also read by System.Text.Json, so every member is a
    /// public property named as in the files.
    /// </summary>
    public class JSONConfig
    {
        public int id { get; set; }
        public int parent { get; set; }
        public string name { get; set; }
        public string help { get; set; }
        public string conditions { get; set; }
        public string type { get; set; }
        public string preset { get; set; }
        public string value { get; set; }
        public string max { get; set; }
        public string min { get; set; }
        public string units { get; set; }
        public int userLevel { get; set; }
        public List<enumPairType> enumPairs { get; set; }
        public List<SettingVisibility> settingVisibility { get; set; }
        public List<VisConditions> visConditions { get; set; }
    }

    /// <summary>One I/O point of a module definition.</summary>
    public class DeviceIO
    {
        public int hardwareIndex { get; set; }
        public int displayIndex { get; set; }
        public int deviceIndex { get; set; }
        public int moduleType { get; set; }
        public int moduleMode { get; set; }
        public int moduleClass { get; set; }
        public int order { get; set; }
        public int node { get; set; }
        public int variant { get; set; }
        public int subType { get; set; }
        public int subVariant { get; set; }
        public int access { get; set; }
        public string name { get; set; }
        public string help { get; set; }
        public string icon { get; set; }
        public string units { get; set; }
        public string format { get; set; }
        /// <summary>Menu path, levels split by '|'.</summary>
        public string category { get; set; }
        /// <summary>Connector letter of the pin on the module's housing.</summary>
        public string connector { get; set; }
    }

    /// <summary>
    /// How many children of one type/mode a parent type/mode takes. A mode of 255 matches any mode.
    /// </summary>
    public class ModuleLimits
    {
        public int moduleType { get; set; }
        public int moduleMode { get; set; }
        public int moduleParentType { get; set; }
        public int moduleParentMode { get; set; }
        public int moduleChildType { get; set; }
        public int moduleChildMode { get; set; }
        public int min { get; set; }
        public int max { get; set; }

        public bool DoesChildTypeAndModeMatch(Module module)
        {
            return module != null && moduleChildType == module.moduleType && (moduleChildMode == 255 || moduleChildMode == module.moduleModeNum);
        }

        public bool DoesParentTypeAndModeMatch(Module module)
        {
            return module != null && moduleParentType == module.moduleType && (moduleParentMode == 255 || moduleParentMode == module.moduleModeNum);
        }
    }
}
