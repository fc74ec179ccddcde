using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace OBNOVO
{
    /// <summary>
    /// A module placed in a configuration: the definition fields copied from its JSONModule, its
    /// settings, and its place in the module tree. Tree and runtime members are not serialized.
    /// </summary>
    public class Module
    {
        private readonly List<Module> children = new List<Module>();
        private int _parent = ModuleInfo.ID_NOT_SET;
        private string _friendlyName;
        private int _hardwareIndex;

        public string moduleName { get; set; }
        public int moduleType { get; set; }
        public int moduleModeNum { get; set; }
        public string moduleModeName { get; set; }
        public string moduleClassName { get; set; }
        public string moduleModeHelp { get; set; }
        public string moduleIcon { get; set; }
        public int displayOrder { get; set; }
        public int ID { get; set; }
        /// <summary>ID of the parent module; follows the parent's ID while the module is attached.</summary>
        public int parent { get => ParentModule?.ID ?? _parent; set => _parent = value; }
        public int userLevel { get; set; }
        public int moduleVersion { get; set; }
        public int loggingModule { get; set; }
        public int canInterface { get; set; }
        public int linkGroup { get; set; }
        public int deviceType { get; set; }
        public List<int> logTypes { get; set; }
        public int variant { get; set; }
        public int subType { get; set; }
        public int subVariant { get; set; }
        public List<DeviceIO> ioDetails { get; set; }
        public List<ModuleLimits> moduleLimits { get; set; }
        public List<ModuleConnection> moduleConnections { get; set; }
        public List<ModuleConnection> existingModuleConnections { get; set; }
        public List<ButtonDetails> buttonDetails { get; set; }
        public List<ContextMenuItem> contextMenuItems { get; set; }
        public List<VisConditions> visConditions { get; set; }
        public List<outputCombinations> outputCombinations { get; set; }
        public List<Config> Settings { get; set; } = new List<Config>();
        public List<Config> Configs { get; set; } = new List<Config>();
        public List<Config> Obselete { get; set; } = new List<Config>();

        /// <summary>Raised on the child (as sender) when AddChild or RemoveChild changes its parent.</summary>
        public event EventHandler ParentChanged;

        [JsonIgnore] public Module ParentModule { get; private set; }
        /// <summary>A copy of the child list in the module collection's order (the order saved and drawn), so callers may re-parent while they walk it.</summary>
        [JsonIgnore] public IEnumerable<Module> Children => children.OrderBy(c => Modules?.IndexOf(c) ?? 0).ToArray();
        [JsonIgnore] public ModuleCollection Modules { get; set; }
        [JsonIgnore] public TreeNode TreeNode { get; set; }
        [JsonIgnore] public bool IsEnabled { get; set; } = true;
        [JsonIgnore] public int moduleMode => moduleModeNum;
        [JsonIgnore] public int? ivecIndex => null;
        [JsonIgnore] public bool isAnalogOutput => false;
        [JsonIgnore] public bool isDigitalOutput => false;

        [JsonIgnore]
        public ModuleClassEnum moduleClassNum
        {
            get
            {
                Enum.TryParse(moduleClassName, out ModuleClassEnum num);
                return num;
            }
        }

        /// <summary>Kept in the "Name" setting; a module without one falls back to its own field, then moduleName.</summary>
        [JsonIgnore]
        public string FriendlyName
        {
            get => Settings?.Find(x => x.name == "Name")?.value ?? _friendlyName ?? moduleName;
            set
            {
                Config name = Settings?.Find(x => x.name == "Name");
                if (name != null)
                    name.value = value;
                else
                    _friendlyName = value;
            }
        }

        /// <summary>Kept in the "Hardware Index" config when the module has one.</summary>
        [JsonIgnore]
        public int hardwareIndex
        {
            get
            {
                Config index = Configs?.Find(x => x.name == "Hardware Index");
                return index == null ? _hardwareIndex : (int)index.value.ToUint();
            }
            set
            {
                Config index = Configs?.Find(x => x.name == "Hardware Index");
                if (index != null)
                    index.value = value.ToString();
                else
                    _hardwareIndex = value;
            }
        }

        /// <summary>This module's own entry in its parent's ioDetails.</summary>
        [JsonIgnore]
        public DeviceIO deviceIO => ParentModule?.ioDetails?.FirstOrDefault(io => io.moduleType == moduleType && io.hardwareIndex == hardwareIndex);

        public void AddChild(Module child)
        {
            if (child.ParentModule == this)
                return;
            child.ParentModule?.children.Remove(child);
            children.Add(child);
            child.ParentModule = this;
            child.ParentChanged?.Invoke(child, EventArgs.Empty);
        }

        public void RemoveChild(Module child)
        {
            if (!children.Remove(child))
                return;
            child.ParentModule = null;
            child._parent = ModuleInfo.ID_NOT_SET;
            child.ParentChanged?.Invoke(child, EventArgs.Empty);
        }

        /// <summary>The nearest ancestor (not the module itself) that matches, or null.</summary>
        public Module AncestorWhere(Func<Module, bool> predicate)
        {
            for (Module m = ParentModule; m != null; m = m.ParentModule)
                if (predicate(m))
                    return m;
            return null;
        }

        public static Module AncestorWhere(Module module, Func<Module, bool> predicate)
        {
            return module?.AncestorWhere(predicate);
        }

        /// <summary>Matching modules below this one, in pre-order.</summary>
        public IEnumerable<Module> DescendentsWhere(Func<Module, bool> predicate)
        {
            foreach (Module child in Children)
            {
                if (predicate(child))
                    yield return child;
                foreach (Module d in child.DescendentsWhere(predicate))
                    yield return d;
            }
        }

        /// <summary>This module's buttonGroup and branelorButtonIDs settings and configs whose group holds button.</summary>
        public IEnumerable<Config> GroupsHolding(Module button) =>
            (Configs == null ? Settings : Settings.Concat(Configs)).Where(s =>
                (s.typeEnum == DataTypeEnum.buttonGroup || s.typeEnum == DataTypeEnum.branelorButtonIDs) && s.valueObject is buttonGroupType g && g.GroupModules.Contains(button));

        /// <summary>Detaches the module from its parent before it is removed.</summary>
        public void BeforeDelete()
        {
            ParentModule?.RemoveChild(this);
        }

        /// <summary>Extra context menu items of this module; plain modules have none.</summary>
        public IEnumerable<TreeNodeToolStripMenuItem> RightClickMenus()
        {
            return null;
        }

        /// <summary>A CAN library card, whose producers follow its calibration.</summary>
        public bool hasCalib()
        {
            return moduleType == (int)ModuleTypeEnum.mod_vcan;
        }

        public bool doesTypeAndModeMatch(Module other)
        {
            return other != null && moduleType == other.moduleType && moduleModeNum == other.moduleModeNum;
        }
    }
}
