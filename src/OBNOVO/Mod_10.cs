/*
 * Turns a flat ModuleCollection into a nested DEV tree and lets callers read and change settings
 * in that tree afterwards. PopulateDevObject makes passes over the same collection in a fixed
 * order. First the APP module fills device.P with its sorted inputs, outputs and settings. Each
 * WIRED_DRIVE_CONTROLLER module then adds EXT and EXTAI onto that same P. Finally AREA modules
 * become Area entries whose MODULES lists are filled by following ParentModule links up to five
 * levels down through GetModulesUnderArea and GetModulesUnderModule; once built, GetSettingBlock,
 * AlterSetting and GetDataType look settings up in that tree by module ID and setting ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace OBNOVO
{
    /// <summary>
    /// Holds only static members: PopulateDevObject is the entry point, and the two private helpers
    /// build the WDCMODULE entries it collects under each Area.
    /// </summary>
    class ModuleTen
    {
        /// <summary>
        /// Builds and returns a DEV from the collection, copying buildDate onto it only when every
        /// pass finishes. Any exception inside the passes is caught and its message stored in
        /// exportErrors. In that case the DEV is returned holding whatever the earlier passes had
        /// already set.
        /// </summary>
        public static DEV PopulateDevObject(ModuleCollection modules, string buildDate)
        {
            // Created before the try block so that the catch block can still return it.
            DEV device = new DEV();

            try
            {
                // One DP object is shared by every APP module seen, and each match overwrites its
                // fields and lists, so with several APP modules the last one in collection order
                // wins.
                DeviceProperties DP = new DeviceProperties();
                // Populate DP
                foreach (Module module in modules)
                {
                    if (module.moduleType == (int)MODULE_TYPE.APP)
                    {
                        DP.T = module.moduleName;
                        DP.ID = module.ID;
                        DP.H = module.moduleModeHelp;
                        DP.nT = module.moduleType;
                        DP.nM = module.moduleModeNum;
                        DP.sM = module.moduleModeName;

                        List<DevIO> INPUTS = new List<DevIO>();
                        foreach (DeviceIO INPUT in module.ioDetails.Where(DeviceIO => DeviceIO.moduleType == (int)IO_TYPE.INPUT).OrderBy(DeviceIO => DeviceIO.hardwareIndex))
                        {
                            DevIO inp = new DevIO
                            {
                                HI = INPUT.hardwareIndex,
                                N = INPUT.name,
                                DI = INPUT.displayIndex,
                                H = INPUT.help,
                                I = INPUT.icon,
                                nC = INPUT.moduleClass,
                                nM = INPUT.moduleMode,
                                nT = INPUT.moduleType,
                                sU = INPUT.units
                            };
                            // FN comes from a separate module rather than from the DeviceIO: each
                            // module whose moduleType equals IO_TYPE.INPUT and has Configs is
                            // checked for a "Hardware Index" config that matches this input. The
                            // match is a string comparison against hardwareIndex.ToString(), so
                            // index 3 matches "3" but not "03". If several modules or settings
                            // match, the last "Name" setting seen overwrites FN, and with no match
                            // FN stays null.
                            foreach (Module m in modules)
                            {
                                if (m.moduleType == (int)IO_TYPE.INPUT && m.Configs != null)
                                {
                                    foreach (Config config in m.Configs)
                                    {
                                        if (config.name == "Hardware Index")
                                        {
                                            if (config.value == INPUT.hardwareIndex.ToString())
                                            {
                                                foreach (Config setting in m.Settings)
                                                {
                                                    if (setting.name == "Name")
                                                    {
                                                        inp.FN = setting.value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            INPUTS.Add(inp);
                        }
                        DP.I = INPUTS;

                        List<DevIO> OUTPUTS = new List<DevIO>();
                        // Outputs use the same ordering and name lookup as inputs, but each DevIO
                        // keeps only HI, N and the looked-up FN; its other fields stay at their
                        // defaults.
                        foreach (DeviceIO OUTPUT in module.ioDetails.Where(DeviceIO => DeviceIO.moduleType == (int)IO_TYPE.OUTPUT).OrderBy(DeviceIO => DeviceIO.hardwareIndex))
                        {
                            DevIO op = new DevIO
                            {
                                HI = OUTPUT.hardwareIndex,
                                N = OUTPUT.name,
                            };
                            // Same "Hardware Index" string match as for inputs, but against
                            // modules whose moduleType equals IO_TYPE.OUTPUT.
                            foreach (Module m in modules)
                            {
                                if (m.moduleType == (int)IO_TYPE.OUTPUT && m.Configs != null)
                                {
                                    foreach (Config config in m.Configs)
                                    {
                                        if (config.name == "Hardware Index")
                                        {
                                            if (config.value == OUTPUT.hardwareIndex.ToString())
                                            {
                                                foreach (Config setting in m.Settings)
                                                {
                                                    if (setting.name == "Name")
                                                    {
                                                        op.FN = setting.value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            OUTPUTS.Add(op);
                        }
                        DP.O = OUTPUTS;

                        // Each Setting is copied field by field into a DSettings. For type
                        // STRING_T, compared case-insensitively through ToUpper, spaces in the
                        // value become underscores, so "Front Door" is stored in V as
                        // "Front_Door". Values of other types, and D in all cases, are kept as
                        // given.
                        List<DSettings> SETTINGS = new List<DSettings>();
                        foreach (Config s in module.Settings)
                        {
                            DSettings se = new DSettings
                            {
                                H = s.help,
                                D = s.preset,
                                E = s.userLevel,
                                ID = s.ID,
                                L = s.min,
                                N = s.name,
                                P = s.parent,
                                T = s.type,
                                U = s.max,
                                V = (s.type.ToUpper() == "STRING_T" ? s.value.Replace(" ", "_") : s.value),
                                C = s.conditions,
                                F = s.format,
                                Un = s.units,
                                EP = s.enumPairs
                            };

                            SETTINGS.Add(se);
                        }

                        DP.SET = SETTINGS;
                        // Set on every APP match; the later passes write into this object, so they
                        // rely on this pass having set device.P first.
                        device.P = DP;
                    }
                }

                // As with DP, one EXTDEV object is reused for every WIRED_DRIVE_CONTROLLER module,
                // so a later match overwrites the fields written by an earlier one.
                WDCMODULE EXTDEV = new WDCMODULE();
                // Populate EXT
                foreach (Module module in modules)
                {
                    if (module.moduleType == (int)MODULE_TYPE.WIRED_DRIVE_CONTROLLER)
                    {
                        EXTDEV.T = module.moduleName;
                        EXTDEV.ID = module.ID;
                        EXTDEV.H = module.moduleModeHelp;
                        EXTDEV.nT = module.moduleType;
                        EXTDEV.nM = module.moduleModeNum;
                        EXTDEV.sM = module.moduleModeName;

                        // Uses the same Settings mapping as the APP module, including the STRING_T
                        // underscore rule.
                        List<DSettings> SETTINGS = new List<DSettings>();
                        foreach (Config s in module.Settings)
                        {
                            DSettings se = new DSettings
                            {
                                H = s.help,
                                D = s.preset,
                                E = s.userLevel,
                                ID = s.ID,
                                L = s.min,
                                N = s.name,
                                P = s.parent,
                                T = s.type,
                                U = s.max,
                                V = (s.type.ToUpper() == "STRING_T" ? s.value.Replace(" ", "_") : s.value),
                                C = s.conditions,
                                F = s.format,
                                Un = s.units,
                                EP = s.enumPairs
                            };

                            SETTINGS.Add(se);
                        }

                        // Configs are appended after the Settings in the same SET list. Unlike
                        // Settings they keep their value exactly as given, with no STRING_T
                        // rewrite, and EP is left unset.
                        if (module.Configs != null)
                        {
                            foreach (Config config in module.Configs)
                            {
                                {
                                    DSettings se = new DSettings
                                    {
                                        H = config.help,
                                        D = config.preset,
                                        E = config.userLevel,
                                        ID = config.ID,
                                        L = config.min,
                                        N = config.name,
                                        P = config.parent,
                                        T = config.type,
                                        U = config.max,
                                        V = config.value,
                                        C = config.conditions,
                                        F = config.format,
                                        Un = config.units
                                    };

                                    SETTINGS.Add(se);
                                }
                            }
                        }

                        EXTDEV.SET = SETTINGS;
                        // Writes through device.P, so an APP module must exist somewhere in the
                        // collection. Without one, device.P is null here, and the catch returns
                        // the device with exportErrors set. Each controller match replaces EXT
                        // with a one-item list.
                        device.P.EXT = new List<WDCMODULE> { EXTDEV };

                        // Get the external analog inputs
                        List<DevIO> INPUTS = new List<DevIO>();
                        // External analog inputs are picked from this controller's ioDetails by
                        // MODULE_TYPE.WDC_EXT_ANALOG_IN and sorted by hardwareIndex. Each is
                        // tagged with PM set to the controller's ID.
                        foreach (DeviceIO INPUT in module.ioDetails.Where(DeviceIO => DeviceIO.moduleType == (int)MODULE_TYPE.WDC_EXT_ANALOG_IN).OrderBy(DeviceIO => DeviceIO.hardwareIndex))
                        {
                            DevIO inp = new DevIO
                            {
                                HI = INPUT.hardwareIndex,
                                N = INPUT.name,
                                DI = INPUT.displayIndex,
                                H = INPUT.help,
                                I = INPUT.icon,
                                nC = INPUT.moduleClass,
                                F = INPUT.format,
                                nM = INPUT.moduleMode,
                                nT = INPUT.moduleType,
                                sU = INPUT.units,
                                PM = module.ID
                            };
                            // The name lookup matches on "Hardware Index" as for the APP inputs,
                            // but among modules whose moduleType equals IO_TYPE.WDC_EXT_ANALOG_IN.
                            // Here FN also gets the STRING_T underscore rule, and A takes the
                            // matching module's "Area" setting; the last match wins for both.
                            foreach (Module m in modules)
                            {
                                if (m.moduleType == (int)IO_TYPE.WDC_EXT_ANALOG_IN && m.Configs != null)
                                {
                                    foreach (Config config in m.Configs)
                                    {
                                        if (config.name == "Hardware Index")
                                        {
                                            if (config.value == INPUT.hardwareIndex.ToString())
                                            {
                                                foreach (Config setting in m.Settings)
                                                {
                                                    if (setting.name == "Name")
                                                    {
                                                        inp.FN = (setting.type.ToUpper() == "STRING_T" ? setting.value.Replace(" ", "_") : setting.value);
                                                    }
                                                    if (setting.name == "Area")
                                                    {
                                                        inp.A = setting.value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            INPUTS.Add(inp);
                        }
                        // Replaced on each controller match, so only the last controller's analog
                        // inputs remain in EXTAI.
                        device.P.EXTAI = INPUTS;
                    }
                }

                // Each AREA module becomes an Area in collection order. areacount numbers them
                // from 1 and is appended to the name, so three AREA modules all named "Zone"
                // become "Zone1", "Zone2" and "Zone3".
                List<Area> areas = new List<Area>();
                int areacount = 0;
                foreach (Module module in modules)
                {
                    if (module.moduleType == (int)MODULE_TYPE.AREA)
                    {
                        areacount += 1;

                        // T is looked up from the type number through TextAsset rather than copied
                        // from the module.
                        Area area = new Area
                        {
                            H = module.moduleModeHelp,
                            ID = module.ID,
                            N = module.moduleName + areacount.ToString(),
                            nM = module.moduleModeNum,
                            nT = module.moduleType,
                            sM = module.moduleModeName,
                            T = TextAsset.GetModuleTypeNameFromTypeNumber((int)module.moduleType)
                        };

                        // Area settings get the same STRING_T rule as above; the AREA module's
                        // Configs are not copied.
                        List<DSettings> SETTINGS = new List<DSettings>();
                        foreach (Config s in module.Settings)
                        {
                            DSettings se = new DSettings
                            {
                                H = s.help,
                                D = s.preset,
                                E = s.userLevel,
                                ID = s.ID,
                                L = s.min,
                                N = s.name,
                                P = s.parent,
                                T = s.type,
                                U = s.max,
                                V = (s.type.ToUpper() == "STRING_T" ? s.value.Replace(" ", "_") : s.value),
                                C = s.conditions,
                                F = s.format,
                                Un = s.units,
                                EP = s.enumPairs
                            };

                            SETTINGS.Add(se);
                        }

                        area.SET = SETTINGS;

                        areas.Add(area);
                    }
                }

                // loop through and assign the child modules 5 levels deep
                foreach (Area a in areas)
                {
                    //level 1
                    List<WDCMODULE> topLevelModules = GetModulesUnderArea(a, modules);

                    // MODULES is a flat list: children at every depth are appended one after
                    // another rather than nested. For Area, then A, then B under A, the list holds
                    // A followed by B, and B's P carries A's ID. Modules more than five levels
                    // below the area are not collected.
                    a.MODULES ??= new List<WDCMODULE>();

                    a.MODULES.AddRange(topLevelModules);

                    //level 2
                    foreach (WDCMODULE module in topLevelModules)
                    {

                        // A WDCMODULE holds only copied fields, so the source Module is fetched
                        // again by ID in order to look for its children. When no Module with that
                        // ID is found, that branch stops there; levels three and four repeat this
                        // step.
                        Module parentModule = modules.Find(x => x.ID == module.ID);
                        if (parentModule != null)
                        {
                            List<WDCMODULE> secondLevelModules = GetModulesUnderModule(parentModule, modules);
                            a.MODULES.AddRange(secondLevelModules);

                            //level 3
                            foreach (WDCMODULE wm in secondLevelModules)
                            {
                                Module secondParentModule = modules.Find(x => x.ID == wm.ID);
                                if (secondParentModule != null)
                                {
                                    List<WDCMODULE> moduleList = GetModulesUnderModule(secondParentModule, modules);
                                    a.MODULES.AddRange(moduleList);

                                    //level 4
                                    foreach (WDCMODULE mmmm in moduleList)
                                    {
                                        Module MMM = modules.Find(x => x.ID == mmmm.ID);
                                        if (MMM != null)
                                        {
                                            List<WDCMODULE> m4List = GetModulesUnderModule(MMM, modules);
                                            a.MODULES.AddRange(m4List);

                                            //level 5
                                            foreach (WDCMODULE wwm in m4List)
                                            {
                                                Module wwMM = modules.Find(x => x.ID == wwm.ID);
                                                if (wwMM != null)
                                                {
                                                    // The fifth level adds its modules but does not look
                                                    // below them.
                                                    List<WDCMODULE> m5List = GetModulesUnderModule(wwMM, modules);
                                                    a.MODULES.AddRange(m5List);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Set only once the area tree is complete; when an exception is caught, neither A
                // nor buildDate is assigned.
                device.A = areas;
                device.buildDate = buildDate;

                return device;
            }
            catch (Exception ex)
            {
                // Only the message is kept, and the exception is not rethrown, so callers must
                // check exportErrors to tell a partial device from a complete one.
                device.exportErrors = ex.Message;

                return device;
            }
        }

        /// <summary>
        /// Returns one WDCMODULE, in collection order, for each module whose ParentModule ID equals
        /// m.ID. WIRED_DRIVE_CONTROLLER, AREA, APP, INPUT and OUTPUT modules are skipped, so they
        /// never appear in an Area's MODULES. The whole collection is scanned on each call, so the
        /// five-level walk costs a full scan for each module it looks below.
        /// </summary>
        private static List<WDCMODULE> GetModulesUnderModule(Module m, ModuleCollection modules)
        {
            List<WDCMODULE> res = new List<WDCMODULE>();

            foreach (Module module in modules)
            {
                if (module.moduleType != (int)MODULE_TYPE.WIRED_DRIVE_CONTROLLER
                    && module.moduleType != (int)MODULE_TYPE.AREA
                    && module.moduleType != (int)MODULE_TYPE.APP
                    && module.moduleType != (int)MODULE_TYPE.INPUT
                    && module.moduleType != (int)MODULE_TYPE.OUTPUT)
                {
                    // Check if this module belongs to the parent module, add it.
                    if ((module.ParentModule?.ID ?? 65535) == m.ID)
                    {
                        // A module with no ParentModule compares as 65535 and also stores 65535 in
                        // P, so it is picked only when m.ID is 65535. mD takes FriendlyName, and T
                        // comes from TextAsset by type number.
                        WDCMODULE wm = new WDCMODULE
                        {
                            ID = module.ID,
                            N = module.moduleName,
                            mD = module.FriendlyName,
                            H = module.moduleModeHelp,
                            nM = module.moduleModeNum,
                            nT = module.moduleType,
                            sM = module.moduleModeName,
                            U = module.userLevel,
                            P = ((module.ParentModule != null) ? module.ParentModule.ID : 65535),
                            I = module.moduleIcon,
                            T = TextAsset.GetModuleTypeNameFromTypeNumber((int)module.moduleType)

                        };

                        // Settings first get the usual STRING_T underscore rule.
                        List<DSettings> SETTINGS = new List<DSettings>();
                        foreach (Config s in module.Settings)
                        {
                            DSettings se = new DSettings
                            {
                                H = s.help,
                                D = s.preset,
                                E = s.userLevel,
                                ID = s.ID,
                                L = s.min,
                                N = s.name,
                                P = s.parent,
                                T = s.type,
                                U = s.max,
                                V = (s.type.ToUpper() == "STRING_T" ? s.value.Replace(" ", "_") : s.value),
                                C = s.conditions,
                                F = s.format,
                                Un = s.units,
                                EP = s.enumPairs
                            };

                            // A setting whose name contains CSS in any case, for example
                            // "cssClass", is reset so that both V and D hold the raw value with
                            // its spaces kept.
                            if (s.name.ToUpper().Contains("CSS"))
                            {
                                se.V = s.value;
                                se.D = s.value;
                            }

                            SETTINGS.Add(se);
                        }

                        // Configs follow the Settings in SET, keep their raw value and get no EP.
                        if (module.Configs != null)
                        foreach (Config config in module.Configs)
                        {
                            {
                                DSettings se = new DSettings
                                {
                                    H = config.help,
                                    D = config.preset,
                                    E = config.userLevel,
                                    ID = config.ID,
                                    L = config.min,
                                    N = config.name,
                                    P = config.parent,
                                    T = config.type,
                                    U = config.max,
                                    V = config.value,
                                    C = config.conditions,
                                    F = config.format,
                                    Un = config.units
                                };

                                // A CSS-named config keeps its raw value in V and has D cleared to
                                // an empty string.
                                if (config.name.ToUpper().Contains("CSS"))
                                {
                                    string val = config.value;
                                    se.V = val;
                                    se.D = string.Empty;
                                }

                                SETTINGS.Add(se);
                            }
                        }

                        // SET holds the module's Settings first and its Configs after them, each
                        // in its own collection order.
                        wm.SET = SETTINGS;

                        res.Add(wm);
                    };
                }
            }

            return res;
        }

        /// <summary>
        /// Builds the first level under an Area the same way GetModulesUnderModule builds the
        /// deeper levels, but matches ParentModule ID against area.ID. CSS-named Settings are
        /// handled differently: here V keeps the raw value and D is cleared. GetModulesUnderModule
        /// copies the raw value into both.
        /// </summary>
        private static List<WDCMODULE> GetModulesUnderArea(Area area, ModuleCollection modules)
        {
            List<WDCMODULE> res = new List<WDCMODULE>();

            foreach (Module module in modules)
            {
                if (module.moduleType != (int)MODULE_TYPE.WIRED_DRIVE_CONTROLLER
                    && module.moduleType != (int)MODULE_TYPE.AREA
                    && module.moduleType != (int)MODULE_TYPE.APP
                    && module.moduleType != (int)MODULE_TYPE.INPUT
                    && module.moduleType != (int)MODULE_TYPE.OUTPUT)
                {
                    // Check if this module belongs to the area, add it.
                    if ((module.ParentModule?.ID ?? 65535) == area.ID)
                    {
                        WDCMODULE wm = new WDCMODULE
                        {
                            ID = module.ID,
                            N = module.moduleName,
                            mD = module.FriendlyName,
                            H = module.moduleModeHelp,
                            nM = module.moduleModeNum,
                            nT = module.moduleType,
                            sM = module.moduleModeName,
                            U = module.userLevel,
                            P = ((module.ParentModule != null) ? module.ParentModule.ID : 65535),
                            I = module.moduleIcon,
                            T = TextAsset.GetModuleTypeNameFromTypeNumber((int)module.moduleType)
                        };

                        List<DSettings> SETTINGS = new List<DSettings>();
                        foreach (Config s in module.Settings)
                        {
                            DSettings se = new DSettings
                            {
                                H = s.help,
                                D = s.preset,
                                E = s.userLevel,
                                ID = s.ID,
                                L = s.min,
                                N = s.name,
                                P = s.parent,
                                T = s.type,
                                U = s.max,
                                V = (s.type.ToUpper() == "STRING_T" ? s.value.Replace(" ", "_") : s.value),
                                C = s.conditions,
                                F = s.format,
                                Un = s.units,
                                EP = s.enumPairs
                            };

                            // The raw value replaces the underscored V, so for a STRING_T named
                            // "cssClass" with value "a b", V stays "a b" and D becomes empty.
                            if (s.name.ToUpper().Contains("CSS"))
                            {
                                string val = s.value;
                                se.V = val;
                                se.D = string.Empty;
                            }

                            SETTINGS.Add(se);
                        }

                        if (module.Configs != null)
                        foreach (Config config in module.Configs)
                        {
                            {
                                DSettings se = new DSettings
                                {
                                    H = config.help,
                                    D = config.preset,
                                    E = config.userLevel,
                                    ID = config.ID,
                                    L = config.min,
                                    N = config.name,
                                    P = config.parent,
                                    T = config.type,
                                    U = config.max,
                                    V = config.value,
                                    C = config.conditions,
                                    F = config.format,
                                    Un = config.units
                                };

                                // Same treatment as the CSS-named Settings above: raw value in V,
                                // empty D.
                                if (config.name.ToUpper().Contains("CSS"))
                                {
                                    string val = config.value;
                                    se.V = val;
                                    se.D = string.Empty;
                                }

                                SETTINGS.Add(se);
                            }
                        }

                        wm.SET = SETTINGS;

                        res.Add(wm);
                    };
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Root of the built tree: P holds the APP module's data and its controllers, A holds the areas
    /// with their flattened MODULES, and exportErrors holds the message of any exception caught
    /// while building. fileVersion starts at 3 on each new instance.
    /// </summary>
    public class DEV
    {
        public int fileVersion { get; set; } = 3;
        public DeviceProperties P { get; set; }
        public List<Area> A { get; set; }
        public string exportErrors { get; set; }
        public string buildDate { get; set; }

        /// <summary>
        /// Returns the first DSettings whose ID equals SettingID inside the module whose ID equals
        /// ModuleID, or null when none is found. P's own SET is checked first. Then, for each area,
        /// the search covers the area's SET when the area has that ID, and its MODULES otherwise. P
        /// and A are dereferenced without null checks, so both must be set.
        /// </summary>
        public DSettings GetSettingBlock(int ModuleID, int SettingID)
        {
            if (P.ID == ModuleID)
            {
                foreach (DSettings s in P.SET)
                {
                    if (s.ID == SettingID)
                    {
                        return s;
                    }
                }
            }

            // An area whose ID matches but which lacks the setting does not end the search; the
            // loop moves on to the next area.
            foreach (Area area in A)
            {
                if (ModuleID == area.ID)
                {
                    foreach (DSettings setting in area.SET)
                    {
                        if (setting.ID == SettingID)
                        {
                            return setting;
                        }
                    }
                }
                else
                {
                    // Only modules listed in MODULES are searched here; the EXT controllers under
                    // P are not.
                    foreach (WDCMODULE module in area.MODULES)
                    {
                        if (module.ID == ModuleID)
                        {
                            foreach (DSettings setting in module.SET)
                            {
                                if (setting.ID == SettingID)
                                {
                                    return setting;
                                }

                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets V on every matching setting instead of stopping at the first one, and looks only at
        /// area settings and modules in MODULES, not at P. The value is stored exactly as passed,
        /// so the STRING_T underscore rule used while building is not applied. IDs with no match
        /// leave the tree unchanged, and nothing is returned to say so.
        /// </summary>
        public void AlterSetting(int moduleID, int settingID, string value)
        {
            foreach (Area area in A)
            {
                if (area.ID == moduleID)
                {
                    foreach (DSettings setting in area.SET)
                    {
                        if (setting.ID == settingID)
                        {
                            setting.V = value;
                        }
                    }
                }
                else
                {
                    foreach (WDCMODULE wm in area.MODULES)
                    {
                        if (wm.ID == moduleID)
                        {
                            foreach (DSettings setting in wm.SET)
                            {
                                if (setting.ID == settingID)
                                {
                                    setting.V = value;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns T of the first matching setting among modules in the areas' MODULES, or an empty
        /// string when none matches; area settings and P are not searched.
        /// </summary>
        public string GetDataType(int moduleID, int settingID)
        {
            foreach (Area area in A)
            {
                foreach (WDCMODULE wm in area.MODULES)
                {
                    if (wm.ID == moduleID)
                    {
                        foreach (DSettings setting in wm.SET)
                        {
                            if (setting.ID == settingID)
                            {
                                return setting.T;
                            }
                        }
                    }
                }
            }

            return "";
        }
    }

    public class DeviceProperties
    {
        public int CCRC { get; set; }
        public int CL { get; set; }
        public int FCRC { get; set; }
        public int FL { get; set; }
        public int FV { get; set; }
        public int SER { get; set; }

        public string T { get; set; } //  Module Name
        public int nT { get; set; }
        public int nM { get; set; }
        public string H { get; set; }
        public int ID { get; set; }
        public string sM { get; set; }

        public List<DevIO> I { get; set; }
        public List<DevIO> O { get; set; }
        public List<DSettings> SET { get; set; }
        public List<WDCMODULE> EXT { get; set; }
        public List<DevIO> EXTAI { get; set; }
    }

    /// <summary>
    /// One input or output entry. HI is the hardware index used to pair it with a module's
    /// "Hardware Index" config, FN is the "Name" setting found that way, and PM is set to the
    /// controller ID for external analog inputs.
    /// </summary>
    public class DevIO
    {
        public int HI { get; set; }
        public string N { get; set; }
        public string FN { get; set; }
        public int DI { get; set; }
        public string I { get; set; }
        public string H { get; set; }
        public int nT { get; set; }
        public int nC { get; set; }
        public int nM { get; set; }
        public string sU { get; set; }

        public string F { get; set; }
        public string C { get; set; }
        public string A { get; set; }
        public int PM { get; set; }
    }

    /// <summary>
    /// Built from one AREA module: N has the area's 1-based position appended, and MODULES is the
    /// flat list of modules up to five levels below it.
    /// </summary>
    public class Area
    {
        public int ID { get; set; }
        public string H { get; set; }
        public string N { get; set; }
        public string T { get; set; }
        public int nT { get; set; }
        public int nM { get; set; }
        public string sM { get; set; }
        public List<DSettings> SET { get; set; }
        public List<WDCMODULE> MODULES { get; set; }

    }

    /// <summary>
    /// Shared record for both Settings and Configs. Only records made from Settings carry EP, and V
    /// may differ from the source value through the STRING_T and CSS rules.
    /// </summary>
    public class DSettings
    {
        public int ID { get; set; }
        public int P { get; set; }
        public string N { get; set; }
        public string H { get; set; }
        public int E { get; set; }
        public string T { get; set; }
        public string D { get; set; }
        public string V { get; set; }
        public string U { get; set; }
        public string L { get; set; }
        public string C { get; set; }
        public string F { get; set; }
        public string Un { get; set; }

        public List<enumPairType> EP { get; set; }
    }


}
