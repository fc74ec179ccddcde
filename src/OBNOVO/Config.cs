/*
 * Represents one setting whose value is held as a string, a byte array or an object. Changes made
 * through the value, bValue and valueObject setters are recorded with UndoRedoManager and raise
 * valueChanged. Setting typeEnum to a consumer type binds the setting to one of the shared
 * Configuration address collections; the setting then raises valueChanged whenever the number of
 * entries naming it as consumer changes. IsAvailable decides visibility from sibling settings in
 * parentModule, using either visConditions or the older parent/conditions pair, so parentModule
 * must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace OBNOVO
{
    public partial class Config
    {
        private string _value;
        /// <summary>
        /// Reference-compared in the valueObject setter, so a distinct but equal instance still
        /// counts as a change.
        /// </summary>
        private IJSONType _valueObject;
        private byte[] _bValue;
        private DataTypeEnum? _typeEnum;
        /// <summary>
        /// Shared collection selected by typeEnum; it stays null for non-consumer types, which
        /// makes Addresses_CollectionChanged do nothing.
        /// </summary>
        private AddressU32Collection _addresses;
        /// <summary>
        /// Last observed number of address entries whose consumer is this setting, so events fire
        /// only when that number moves.
        /// </summary>
        private int ConsumerCount;

        public int ID { get; set; }

        // ID of parent setting, where there is one
        public int parent { get; set; }

        // Reference to the module this config belongs to. Used during
        // load when using an old version of a .mhc file.
        [JsonIgnore]
        public Module parentModule { get; set; }

        public string name { get; set; }        // Setting Name
        public string help { get; set; }        // Help Information string 
        public string units { get; set; }       // Measurement units used for settings

        /// <summary>
        /// String view of typeEnum. The getter gives an empty string when typeEnum has no value.
        /// </summary>
        public string type
        {
            get
            {
                return typeEnum.ToString();
            }
            set
            {
                // Case-insensitive parse, so "ConsumerList" gives consumerList. An unknown name
                // leaves typeEnum unchanged rather than clearing it.
                if (Enum.TryParse<DataTypeEnum>(value, true, out DataTypeEnum temp))
                {
                    // Goes through the typeEnum setter so that consumer types get their address
                    // binding.
                    typeEnum = temp;
                }
            }
        }

        public string preset { get; set; }      // Default value to set setting to 
        public string value
        {
            get => _value;
            set
            {
                // Assigning the same string records nothing and raises no event.
                if (_value != value)
                {
                    string oldValue = _value;
                    _value = value;
                    // The undo action captures both the old and the new value so the change can be
                    // reversed or reapplied.
                    UndoRedoManager.RecordAction(new SettingValueChangedAction(this, oldValue, value));
                    valueChanged?.Invoke(this, this);
                }
            }
        }

        public event EventHandler<Config> valueChanged;

        /// <summary>
        /// Skips undo recording and the valueChanged event; only the backing field changes.
        /// </summary>
        public void SetValueSilent(string newValue)
        {
            _value = newValue; // Directly assign the new value to avoid triggering the setter.
        }

        public string conditions { get; set; }  // Parent setting conditions for displaying setting

        public int userLevel { get; set; }       // User access level required for settings visibility on UI
        public int management { get; set; }      // If a setting can be changed by the user.
        public string max { get; set; }         // Maximum value setting can be set to
        public string min { get; set; }         // Minium ...
        public string format { get; set; }      // Format string for validating user input.
        
        public byte[] bValue 
        { 
            get => _bValue;
            set
            {
                // Compares array references, not contents, so a new array with identical bytes
                // still records an undo action.
                if (_bValue != value)
                {
                    byte[] oldValue = _bValue;
                    _bValue = value;
                    UndoRedoManager.RecordAction(new SettingBValueChangedAction(this, oldValue, value));

                    // The change is always recorded, but listeners are notified only once the
                    // setting has a TreeNode.
                    if (TreeNode != null)
                    {
                        valueChanged?.Invoke(this, this);
                    }
                }
            }
        }

        public List<SettingVisibility> settingVisibility { get; set; } // List of current setting combinations that have been loaded from configuration file
        public List<enumPairType> enumPairs { get; set; }
        public DataTypeEnum? typeEnum 
        { 
            get => _typeEnum;
            set
            {
                // Re-assigning the current type does nothing, so the same collection is not
                // subscribed a second time.
                if (_typeEnum != value)
                {
                    _typeEnum = value;

                    // Each consumer type maps to its own shared Configuration collection. Other
                    // types leave _addresses at whatever it held before.
                    if (typeEnum == DataTypeEnum.consumerList)
                    {
                        _addresses = Configuration.addresses;
                        Configuration.addresses.CollectionChanged += Addresses_CollectionChanged;
                    }
                    else if (typeEnum == DataTypeEnum.consumerU32)
                    {
                        _addresses = Configuration.addressU32s;
                        Configuration.addressU32s.CollectionChanged += Addresses_CollectionChanged;
                    }
                    else if (typeEnum == DataTypeEnum.consumerPwm32)
                    {
                        _addresses = Configuration.addressPWMs;
                        Configuration.addressPWMs.CollectionChanged += Addresses_CollectionChanged;
                    }
                    else if (typeEnum == DataTypeEnum.consumerListAudio)
                    {
                        _addresses = Configuration.addressAudios;
                        Configuration.addressAudios.CollectionChanged += Addresses_CollectionChanged;
                    }
                    else if (typeEnum == DataTypeEnum.consumerColour)
                    {
                        _addresses = Configuration.addressColours;
                        Configuration.addressColours.CollectionChanged += Addresses_CollectionChanged;
                    }
                }
            }
        }

        private void Addresses_CollectionChanged(object sender, EventArgs e)
        {
            int count = 0;
            if (_addresses != null)
            {
                // Counts entries that name this setting as consumer, e.g. a cached 0 and a new
                // assignment give 1, so the event fires and 1 is stored. A later unrelated change
                // that leaves the count at 1 raises nothing.
                count = _addresses.Count(x => x.consumer == this);
                if (count != ConsumerCount)
                {
                    valueChanged?.Invoke(this, this);
                    ConsumerCount = count;
                }
            }
        }

        [JsonIgnore]
        public TreeNode TreeNode { get; set; }

        public List<VisConditions> visConditions { get; set; } // List of conditions to make a setting visible or not
        public List<outputCombinations> outputCombinations { get; set; } // Used for reversing the outputCombinations from settings into configs for output, where there is no visConditions

        [JsonIgnore]
        public IJSONType valueObject 
        {
            get => _valueObject;
            set
            {
                // Casting both sides to object forces a reference comparison.
                if ((object)_valueObject != (object)value)
                {
                    IJSONType oldValue = _valueObject;
                    _valueObject = value;
                    UndoRedoManager.RecordAction(new SettingObjectChangedAction(this, oldValue, value));
                    valueChanged?.Invoke(this, this);
                }
            }
        }

        // Check the visibility conditions are satisfied
        public bool IsAvailable()
        {
            // Remains null until some condition sets it.
            bool? visible = null;
            string[] conditions;
            //if standalone diagnostics buttons, local copy of globalOP setting only visible when there is a target module
            if (parentModule.moduleType == 5 
                && ID == 30)
            {
                // For this module type and ID, visibility depends only on whether the parent
                // module's output combinations include one whose master hardware index matches
                // this module.
                List<outputCombinations> comb = parentModule.ParentModule.outputCombinations;
                return (comb != null) && comb.Any(x => x.masterHardwareIndex == parentModule.hardwareIndex);
            }

            //process for conditional visibility, if used
            if (visConditions != null)
            {
                // Conditions are applied in order. A condition that matches overwrites visible,
                // and a non-matching one only fills it when it is still unset, so the last match
                // wins.
                for (var x = 0; x < visConditions.Count; x++)
                {
                    VisConditions condition = visConditions[x];
                    // Settings are searched first, then Configs when present, so the first setting
                    // with a matching ID is used.
                    IEnumerable<Config> allConfigs = 
                        parentModule.Configs == null ? parentModule.Settings : 
                        parentModule.Settings.Concat(parentModule.Configs);
                    Config par = allConfigs.FirstOrDefault(p => p.ID == condition.settingID);
                    if (par == null)
                    {
                        // A condition that names an unknown setting applies its visible flag
                        // directly.
                        visible = condition.visible;
                    }
                    else
                    {
                        string parValue = "";
                        // Consumer-type parents reduce to "1" if any address entry names them as
                        // consumer and "0" otherwise, so conditions on them compare against "1" or
                        // "0".
                        if (par.typeEnum == DataTypeEnum.consumerList)
                        {
                            parValue =
                                Configuration.addresses
                                .Where(x => x.consumer == par)
                                .Count() > 0 ? "1" : "0";
                        }
                        else if (par.typeEnum == DataTypeEnum.consumerU32)
                        {
                            parValue =
                                Configuration.addressU32s
                                .Where(x => x.consumer == par)
                                .Count() > 0 ? "1" : "0";
                        }
                        else if (par.typeEnum == DataTypeEnum.consumerPwm32)
                        {
                            parValue =
                                Configuration.addressPWMs
                                .Where(x => x.consumer == par)
                                .Count() > 0 ? "1" : "0";
                        }
                        else if(par.typeEnum == DataTypeEnum.consumerListAudio)
                        {
                            parValue =
                                Configuration.addressAudios
                                .Where(x => x.consumer == par)
                                .Count() > 0 ? "1" : "0";
                        }
                        else if (par.typeEnum == DataTypeEnum.consumerColour)
                        {
                            parValue =
                                Configuration.addressColours
                                .Where(x => x.consumer == par)
                                .Count() > 0 ? "1" : "0";
                        }
                        else if (par.typeEnum == DataTypeEnum.string_t)
                        {
                            // A string setting counts as "1" when it is non-empty.
                            parValue = par.value.Length > 0 ? "1" : "0";
                        }
                        else
                        {
                            parValue = par.value.ToString();
                        }

                        // The condition text is a comma list, e.g. " 1, 2" becomes "1" and "2"
                        // after trimming. A parent value of "2" matches, while "3" does not.
                        conditions = condition.condition.Split(',');
                        List<string> compareconditions = new List<string>();

                        for (var i = 0; i < conditions.Length; i++)
                        {
                            conditions[i] = conditions[i].Trim();
                            compareconditions.Add(conditions[i]);
                        }
                        if (compareconditions.Contains(parValue))
                        {
                            visible = condition.visible;
                        }

                        // On no match the opposite flag is taken, but only if no earlier condition
                        // set a value. Example: visible=true with no match gives false, and a
                        // later match can set it back to true.
                        if (!visible.HasValue) { visible = !condition.visible; }
                    }
                }
                return (bool)visible;
            }

            //process if using original "Dependancy" and "Condition" refernce methodology
            else
            {
                IEnumerable<Config> allConfigs =
                        parentModule.Configs == null ? parentModule.Settings :
                        parentModule.Settings.Concat(parentModule.Configs);
                // parent holds the ID of the controlling setting. If no such setting exists, this
                // setting is shown.
                Config parentConfig = allConfigs.FirstOrDefault(p => p.ID == parent);
                if (parentConfig == null)
                    return true;
                // The own conditions string is split the same way. Parent values are compared
                // against it as exact trimmed strings.
                conditions = this.conditions.Split(',');

                for (var i = 0; i < conditions.Length; i++)
                {
                    conditions[i] = conditions[i].Trim();
                }

                //get the valueObject value if there is one
                string parentValue = "";
                switch (parentConfig.typeEnum)
                {
                    // Button-group parents compare by module count, e.g. three GroupModules give
                    // "3", which is shown only if "3" is listed.
                    case DataTypeEnum.buttonGroup:
                    case DataTypeEnum.branelorButtonIDs:
                        parentValue = ((buttonGroupType)parentConfig.valueObject).GroupModules.Length.ToString();
                        return conditions.Contains(parentValue);
                    case DataTypeEnum.globalOPFuncIDs:
                        parentValue = ((globalOPFuncIDType)parentConfig.valueObject).opFuncModules.Length.ToString();
                        return conditions.Contains(parentValue);
                    // Consumer parents give "1" if any address entry names them as consumer and
                    // "0" otherwise, e.g. conditions "1" show this setting only once the parent
                    // has an entry.
                    case DataTypeEnum.consumerList:
                        parentValue =
                            Configuration.addresses
                            .Where(x => x.consumer == parentConfig)
                            .Count() > 0 ? "1" : "0";
                        return conditions.Contains(parentValue);
                    case DataTypeEnum.consumerU32:
                        parentValue =
                            Configuration.addressU32s
                            .Where(x => x.consumer == parentConfig)
                            .Count() > 0 ? "1" : "0";
                        return conditions.Contains(parentValue);
                    case DataTypeEnum.consumerPwm32:
                        parentValue =
                            Configuration.addressPWMs
                            .Where(x => x.consumer == parentConfig)
                            .Count() > 0 ? "1" : "0";
                        return conditions.Contains(parentValue);
                    case DataTypeEnum.consumerListAudio:
                        parentValue =
                            Configuration.addressAudios
                            .Where(x => x.consumer == parentConfig)
                            .Count() > 0 ? "1" : "0";
                        return conditions.Contains(parentValue);
                    case DataTypeEnum.consumerColour:
                        parentValue =
                            Configuration.addressColours
                            .Where(x => x.consumer == parentConfig)
                            .Count() > 0 ? "1" : "0";
                        return conditions.Contains(parentValue);
                }

                //get the .value value
                return conditions.Contains(parentConfig.value.Trim());
            }
        }
    }
}
