using System;
using System.Collections.Generic;
using System.Reflection;


namespace OBNOVO
{
    // Contains the links between Module IDs and configIDs defined in the configuration space of a master or slave device.
    // If a new source-target link is added in the script, a new entry in this list is created.
    public class SourceTargetLinks
    {
        /// <summary>
        /// 65535 is the default until a link is set; a real module address is expected to replace
        /// it.
        /// </summary>
        public Int32 moduleIdLocal { get; set; } = 65535;   // Address of a module-Id within module-Connections of a master device.

        /// <summary>
        /// 255 is the default until a config ID is assigned.
        /// </summary>
        public Int32 configIDLocal { get; set; } = 255;      // Config-ID (within a module) of the local device, where the current setting is located.

        /// <summary>
        /// Uses the same 65535 default as moduleIdLocal.
        /// </summary>
        public Int32 moduleIdRemote { get; set; } = 65535;  // Address of a module-Id within module-Connections of a slave device.

        /// <summary>
        /// Uses the same 255 default as configIDLocal.
        /// </summary>
        public Int32 configIDRemote { get; set; } = 255;     // Config-ID (within a module) of the remote device, where the current setting is located.
    }

    // ---------------------------------------------------------------------------------------------------------------
    // Module regarding Source / Target connections that are possible within a System Setup.
    public class ModuleConnection
    {
        public String description { get; set; }             // textual description of the module-Id. Used for mouse tool tip.
        public Int32 moduleType { get; set; }               // GALLATRO module  type as referenced in the configuration-FLASH area.
        public Int32 moduleMode { get; set; }               // GALLATRO module  mode as referenced in the configuration-FLASH area.
        /// <summary>
        /// Stays null until assigned, so callers must check it before enumerating.
        /// </summary>
        public List<SourceTargetLinks> sourceTargetLinks { get; set; }
    }

    // contains the address of a configId inside a module, so that source target links can be created properly.
    public class VisConditions
    {
        public Int32 settingID { get; set; }                // ConfigId that should be hidden / shown depending on a condition.
        /// <summary>
        /// Variables are resolved through the 'context' object, so a bare name without that prefix
        /// does not refer to a setting.
        /// </summary>
        public String condition { get; set; }               // JavaScript expression to evaluate on the current settings data.
                                                            // (variables found inside this expression require the 'context' object as prfix)
        public Boolean visible { get; set; }                // Evaluation result of the condition expression
    }

    public class outputCombinations
    {
        public Int32 masterHardwareIndex { get; set; }      // master hardware (mounted on Master-Module) which determines the output power of slave outputs
        public Int32 slaveHardwareIndex { get; set; }       // slave hardware type related to the current setting
        /// <summary>
        /// Limit for this one masterHardwareIndex/slaveHardwareIndex pair; each other pair carries
        /// its own value.
        /// </summary>
        public Int32 maximumCurrent { get; set; }           // maximum possible value related to the master/slave hardware combination.
        public Int32 childModuleType { get; set; }          // child output (type, variant, sub type, sub variant) that this combination hides
        public Int32 childModuleVariant { get; set; }
        public Int32 childModuleSubType { get; set; }
        public Int32 childModuleSubVariant { get; set; }
        public Int32 outputModuleMode { get; set; }         // mode of the combination output child whose "in use" setting hides it
    }

    // ------------------------------------------------------------------------------------------------------------------
    // Button text rendering coordinates within button icons 
    public class DrawableButton
    {
        public Int32 id { get; set; }
        /// <summary>
        /// Stored as strings, so width and height must be parsed before they can be used as
        /// numbers.
        /// </summary>
        public List<String> size { get; set; }          // [width, height] e.g.
        public List<String> position { get; set; }      // [x, y ]
    }

    // --------------------------------------------------------------------------
    // Context-menu items for BRANELOR_STEM link devices (connected slaves) manipulation
    public class ContextMenuItem
    {
        public Int32 moduleType { get; set; }               // GALLATRO module  type as referenced in the configuration-FLASH area.
        public Int32 moduleMode { get; set; }               // GALLATRO module  mode as referenced in the configuration-FLASH area.
    }

    // Rendering details for textinput buttons
    public class ButtonDetails : IEquatable<ButtonDetails>, IComparable<ButtonDetails>
    {
        public Int32 index { get; set; }                // GALLATRO-Button identifier
        /// <summary>
        /// Each string holds four space-separated integers that must be split and parsed.
        /// </summary>
        public List<String> mask { get; set; }          // ['r1 c1 r2 c2'] like e.g.   // [Int, Int, Int, Int]
        public List<DrawableButton> drawable { get; set; }  // List of drawable button -objects  [DrawableButton, ...]
        /// <summary>
        /// When this is null or empty, the default button icon is kept.
        /// </summary>
        public List<String> size { get; set; }          // [width height] if specified, the current default button icon is replaced

        // Overridden for using e.g. Distinct() -functionality on ButtonDetails lists
        public override Boolean Equals(Object obj) {
            if (obj == null) return false;

            ButtonDetails buttondetails = obj as ButtonDetails;
            if (buttondetails == null)
                return false;

            else return Equals((buttondetails));
        }

        // Default comparer for Button-Details.
        // Used for sorting to get them processed in their natural order (0, 1, 2..)
        public Int32 CompareTo(ButtonDetails buttondetail)
        {
            // A null argument sorts before any instance, so null entries end up first in an
            // ascending sort.
            if (buttondetail == null) return 1;
            // Ordering uses index only; entries sharing an index compare as equal and their
            // relative order after sorting is not fixed.
            return this.index.CompareTo(buttondetail.index);
        }

        // important for the HashSet collection class
        public override Int32 GetHashCode()
        {
            // Hashes on index alone, matching Equals, so HashSet and Distinct() treat two
            // ButtonDetails with the same index as duplicates even when mask, drawable or size
            // differ.
            return this.index;
        }

        // IEquatable interface implementation
        public Boolean Equals(ButtonDetails other)
        {
            if (other == null) return false;
            return (this.index.Equals(other.index));
        }
    }

    // --------------------------------------------------------------------
    // SettingRecord value & description for EnumPair types 
    public class enumPairType
    {
        public Int32 value { get; set; }
        public String description { get; set; }

        // explicit copy
        public enumPairType Clone()
        {
            // The copy gets the same description reference; strings are immutable, so sharing it
            // cannot alter the source.
            enumPairType enump = new enumPairType();
            enump.value = this.value;
            enump.description = this.description;
            return enump;
        }
    }

    // ------------------------------------------------------------------------
    // info from scripts how to toggle visibility of settings inside device tab.
    // NOTE: all SettingsVisibility-objects are owned / handled by the Device.SettingCategory; 
    //       device interconnections (like source-target settings) could possibly have
    //       toggle requirements too. 
    public class SettingVisibility
    {
        public Int32 ID { get; set; }
        public String Value { get; set; }
    }
}
