/*
 * Turns a config's value string into a typed value object chosen by the config's type. Colours are
 * parsed directly; module links, button groups and output function lists are comma-separated
 * module IDs looked up in the module collection. Entries splits the string, and FindModules
 * resolves each ID, reporting any it cannot find to the optional error list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace OBNOVO
{
    public partial class Config
    {
        [JsonIgnore]
        public int id => ID;

        /// <summary>The attribute number a CAN connection point's functions are matched on: the config's ID.</summary>
        [JsonIgnore]
        public enumNumAttribute numAttribute => (enumNumAttribute)ID;

        public IJSONType GetTypeValueObject(ModuleCollection modules, ErrorList errors)
        {
            // Uses the config's own stored value string.
            return GetTypeValueObject(value, modules, errors);
        }

        /// <summary>
        /// Makes the typed value of colour, module link, group and output function settings from
        /// the value string; other types give null. Module IDs that the collection lacks are left
        /// out and reported in errors (when given).
        /// </summary>
        public IJSONType GetTypeValueObject(string value, ModuleCollection modules, ErrorList errors)
        {
            switch (typeEnum)
            {
                case DataTypeEnum.colour:
                case DataTypeEnum.hsColour:
                    return ColourType.Parse(value);
                case DataTypeEnum.areaID:
                case DataTypeEnum.branelorScreenID:
                    // Only the first found module is linked; if none is found, the link holds
                    // null.
                    return new ModuleLinkType(FindModules(value, modules, errors).FirstOrDefault());
                case DataTypeEnum.buttonGroup:
                case DataTypeEnum.branelorButtonIDs:
                    return new buttonGroupType(FindModules(value, modules, errors));
                case DataTypeEnum.globalOPFuncIDs:
                    // The found modules' IDs are cast to ushort and looked up again by the
                    // globalOPFuncIDType constructor.
                    return new globalOPFuncIDType(FindModules(value, modules, errors).Select(m => (ushort)m.ID).ToArray(), modules);
                case DataTypeEnum.globalOPFuncIDsChan:
                    List<globalOPFuncIDChanType.opFuncModChan> chans = new List<globalOPFuncIDChanType.opFuncModChan>();
                    foreach (string entry in Entries(value))
                    {
                        // An entry "12:3" gives module 12 on channel 3; without a ":" part the
                        // channel is 0, and entries whose module is not found are dropped.
                        string[] parts = entry.Split(':');
                        Module module = FindModules(parts[0], modules, errors).FirstOrDefault();
                        if (module != null)
                            chans.Add(new globalOPFuncIDChanType.opFuncModChan { module = module, channel = parts.Length > 1 ? (byte)parts[1].ToUint() : (byte)0 });
                    }
                    return new globalOPFuncIDChanType(chans);
                default:
                    return null;
            }
        }

        private static IEnumerable<string> Entries(string value)
        {
            // A null value gives no entries, and "12, ,15" gives "12" and "15".
            return (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        private static List<Module> FindModules(string value, ModuleCollection modules, ErrorList errors)
        {
            List<Module> found = new List<Module>();
            foreach (string entry in Entries(value))
            {
                uint id = entry.ToUint();
                // Both values mean no module is set, so they are skipped without an error.
                if (id == ModuleInfo.ID_NOT_SET || id == uint.MaxValue)
                    continue;
                // A null collection finds nothing, so each ID is reported as missing.
                Module module = modules?.Find(m => m.ID == id);
                if (module != null)
                    found.Add(module);
                else
                    errors?.Add("Module ID " + id + " not found");
            }
            return found;
        }
    }
}
