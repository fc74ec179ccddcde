/*
 * Defines numeric codes for module kinds, setting data types, memory and node kinds, user levels
 * and display options, plus interfaces for cloning JSON values and for undoable actions.
 * ModuleType and UniqueModuleTypeEnum take their values from ModuleTypeEnum, so a cast between
 * them keeps the number and lands on the matching kind. Many members get their value from their
 * position, so inserting or reordering one renumbers every later member.
 */
using System;
using System.Xml.Serialization;
using static DeviceComms.Device.Device;

namespace OBNOVO
{
    /// <summary>
    /// Values fall as expertise rises: Essential is 10, Intermediate 5 and Advanced 0, so a numeric
    /// comparison orders them opposite to skill.
    /// </summary>
    public enum UserLevels
    {
        Essential = 10,
        Intermediate = 5,
        Advanced = 0


    }
    public enum ModuleTypeEnum
    {
        /// <summary>
        /// Values up to COMBINATION are implicit: mod_sysmem is 0 and COMBINATION is 67, so
        /// JUJULIGHTBAR = 68 follows without a gap. Codes 0 to 36 sit at the same positions as
        /// cfgModuleTypes; for example, mod_vcan and MODULE_VEHICLECAN are both 27.
        /// </summary>
        mod_sysmem,
        mod_and,
        mod_or,
        mod_ipmom,
        W3LIGHTBAR,
        mod_opbool,
        DEVICE,
        mod_shower,
        mod_W3Dynamic,
        mod_lockoutroll,
        mod_config,
        AREA,
        mod_flush,
        mod_cmd,
        mod_status,
        mod_dlysched,
        mod_extcan300,
        mod_dummy,
        spare,
        mod_eventsched,
        mod_irwalkaway,
        mod_frmmodbus,
        mod_tomodbus,
        mod_siren,
        mod_runlock,
        mod_handset,
        mod_button,
        mod_vcan,
        mod_timer,
        mod_splitcharger,
        mod_powermeter,
        mod_purge,
        PTSTIMEMANUI,
        mod_iptana,
        mod_statnum,
        mod_lockoutleg,
        mod_light,
        COLLECTIONNODE,
        mod_latch,
        mod_fan,
        mod_setpoint,
        PWMDRIVER,
        SWITCH,
        OUTPUTFUNCTION,
        mod_st4,
        STANDBYT4PAGE,
        STANDBYT4BUTTON,
        DIMMERLIGHT,
        STEINHARTHART,
        NUMERICUPDOWN,
        TEMPCTRL,
        STANDBYT4REGISTER,
        STANDBYT4TEXTSELECTOR,
        PURGEMASTER,
        LOGGINGJSON,
        CANLIBCANLOST,
        PWMRAMP,
        SIREN,
        SIRENTONE,
        SPEAKER,
        PTT,
        RADIO,
        AIRHORN,
        PLAYBACK,
        AUTORECALL,
        SCREENNOTIFY,
        GROUP,
        COMBINATION,
        /// <summary>
        /// From here the values are explicit and leave gaps at 69 to 72, 74, 75, 77 and 83;
        /// UniqueModuleTypeEnum.Notes uses 74.
        /// </summary>
        JUJULIGHTBAR=68,
        TRAFFICADVISOR=73,
        NX_HANDSET = 76,
        JUJURUNNINGLIGHT = 78,
        STANDBYT4FULLCFG=79,
        AUDIOPLAY = 80,
        TELE=81,
        PTS_Image = 82,
        BRANELOR_PTS24=84,
        BRANELOR_PTS24SCREEN=85,
        BRANELOR_PTS24BUTTON=86,
        BRANELOR_PTS=87,
        BRANELOR_PTS_TEXT=88,

        // Other names for the kinds above.
        HANDSET = mod_handset,
        /// <summary>
        /// Each alias shares its target's value, so parsing either name gives the same member; for
        /// a shared value, .NET does not define which name ToString returns.
        /// </summary>
        BUTTON = mod_button,
        BRANELOR_HandsetButton = mod_button,
        OUTPUT = mod_opbool,
        CANLIB_MODULE = mod_vcan,
        CAN_control = mod_vcan,
        NX_STANDBYT4PAGE = STANDBYT4PAGE,
        Juluen_PWM = JUJULIGHTBAR,
        PCU22_JUEMLUEN_LIGHT = JUJURUNNINGLIGHT,
        NX_PTS24 = BRANELOR_PTS24,
        SCREEN = BRANELOR_PTS24SCREEN,
        BRANELOR_SCREEN = BRANELOR_PTS24SCREEN,
        BRANELOR_PTS_Screen = BRANELOR_PTS24SCREEN,
        BRANELOR_BS_Screen_PTS = BRANELOR_PTS24SCREEN,
        BRANELOR_BS_Screen_PTS24 = BRANELOR_PTS24SCREEN,
        PTS_BUTTON = BRANELOR_PTS24BUTTON,
        BRANELOR_PTS_BUTTON = BRANELOR_PTS24BUTTON,
        BRANELOR_BS_PTS_Button = BRANELOR_PTS24BUTTON,

        // Kinds of other product families that this one does not define; their codes are kept
        // clear of the ones above.
        NX_HANDSET_ADD = 200,
        /// <summary>
        /// Numbered on from NX_HANDSET_ADD: this is 201 and serlcdswitch is 218, still below end =
        /// 255.
        /// </summary>
        NX_HANDSET_WEAR_TEMPLATE,
        NX_STANDBYS2,
        NX_STANDBYS3,
        BRANELOR_RECTANGLE,
        ISLIDE_CTR,
        BUTTON_GROUP_R1,
        BUTTON_GROUP_R2,
        Luxor_PCU,
        COMBINATION_MIXER_OUTPUT,
        MasterSlaveOutput,
        MINIPLEX_INPUT,
        MINIPLEX_LED,
        BRANELOR_NX,
        BRANELOR_REFILL,
        BRANELOR_FS,
        BRANELOR_FILL,
        sensor,
        serlcdswitch,

        /// <summary>Marks the end of the modules in a saved configuration.</summary>
        end = 255



    }
    public enum LightbarGUIType
    {
        None,
        LightBar,
        RunningLight,
        RunningLightLeft,
        RunningLightRight,
        Surface,
        External
    }
    /// <summary>
    /// The module types the Global Output Function Editor names, with the codes of ModuleTypeEnum:
    /// the LED outputs (Controller), the output functions, and the lightbars it opens on.
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// Casting keeps the number: Controller is 5 and maps to ModuleTypeEnum.mod_opbool, while
        /// SurfaceLightbarDisplay is 78 and maps to JUJURUNNINGLIGHT.
        /// </summary>
        Controller = ModuleTypeEnum.mod_opbool,
        DigitalButton = ModuleTypeEnum.mod_W3Dynamic,
        GlobalOutputFunction = ModuleTypeEnum.OUTPUTFUNCTION,
        LightbarDisplay = ModuleTypeEnum.JUJULIGHTBAR,
        SurfaceLightbarDisplay = ModuleTypeEnum.JUJURUNNINGLIGHT
    }
    public enum GlobalOutputFunctionMode
    {
        LightbarEditor = 4
    }
    /// <summary>IDs of the lightbar's flash pattern settings.</summary>
    public enum lightbarSelect
    {
        singleLEDflashPattern = 5,
        mutiLEDflashPattern = 6
    }
    /// <summary>
    /// Values are explicit and not in sequence, so 0, 4, 7, 9 and 11 to 14 name no class; a new
    /// field defaults to 0 and so holds an unnamed value.
    /// </summary>
    public enum ModuleClassEnum
    {
        Modules = 15,
        Controllers = 1,
        AdditionalControllers = 2,
        Dummy = 17,
        NetworkManagement = 10,
        Logic = 16,
        ControllerSubModule = 8,
        Area = 5,
        GlobalOutputFunction = 6,
        Switches = 3
    }

    /// <summary>
    /// All is 3, the union of Standard (1) and Custom (2), so a test with &amp; Custom or
    /// HasFlag(Custom) is true for both Custom and All.
    /// </summary>
    [Flags]
    internal enum DirectoryScopeEnum
    {
        Standard = 1,
        Custom = 2,
        All = Standard | Custom
    }

    public enum SoftwareProductTargets
    {
        BRANELOR,
        WDC
    }

    public enum DataTypeEnum
    {
        /// <summary>
        /// -1 lies below every other code, all of which start at 0.
        /// </summary>
        notfound = -1,
        u32 = 0,
        u16 = 1,
        u8 = 2,
        producer = 3,
        consumerList = 4,
        deciU32 = 5,
        deciU16 = 6,
        deciU8 = 7,
        s8 = 8,
        s16 = 9,
        s32 = 10,
        string_t = 11,
        bool_t = 12,
        ipAddress = 13,
        arrU8 = 14,
        arrSchU32L = 15,
        deciS32 = 16,
        deciS16 = 17,
        deciS8 = 18,
        css_string = 19,
        schU32 = 20,
        hexU32 = 21,
        hexU16 = 22,
        hexU8 = 23,
        css_arr = 24,
        enum_t = 25,
        colour = 26,
        producerU32 = 27,
        consumerU32 = 28,
        producerOli32=29,
        consumerOli32=30,
        arrSchU32E=31,
        producerPwm32=32,
        consumerPwm32=33,
        arrU32=34,
        areaID=35,
        msStyleGroup=36,
        msUserLevel=37,
        conPoint=38,
        daySecsU32=39,
        timeSecsU32=40,
        timeSecsU16=41,
        timeSecsDeciU16=42,
        canlibCode=43,
        arrU16=44,
        producerAudio=45,
        consumerAudio=46,
        consumerListAudio=47,
        hsColour=48,
        producerColour=49,
        consumerColour=50,
        buttonGroup=51,
        globalOPFuncIDs=52,
        globalOPFuncIDsChan=53,
        branelorScreenID=54,
        branelorButtonIDs=55,

        // Setting type codes of the saved (binary) configuration, where they differ from the
        // definition types above.
        Int32 = 100, Int320, SystemTime, minMax, Int32Rw,
        /// <summary>
        /// The saved-type codes continue implicitly from Int32 = 100, so Int16 is 105, boolean 120
        /// and data 149; a member inserted on these lines shifts every later code.
        /// </summary>
        Int16, Int160, UInt16, minMax16, Int16Rw,
        Int8, int8, Int80, infomsgIn, files,
        range, twotimes, range16, twotimes16, rangeSmall,
        boolean, consumer, producerIm32u32, producerIm32oli32, citcomRGB,
        consPoolIn, consumerU32In, consumerList16, producerList,
        str8, pubid, hexId, dropDown8, dropDown8Rw, dropDown16, dropDown16Rw,
        address, addressString, latComp, u32DropDown, int32_IP, comboBox,
        /// <summary>
        /// Colour here is 142, a separate member from colour = 26 above; the names differ only in
        /// case, as Int8 (110) and int8 (111) do.
        /// </summary>
        Colour, multiColour, colour16, multiColour16, multiColourRw, img16, quad, data
        


    }

    public enum Orientations
    {
        Landscape,
        Portrait,
        PortraitInverted,
        LandscapeInverted
    }
    public enum MemoryTypes
    {
        /// <summary>
        /// NotAllocated is -1, outside the 0 to 6 range of the allocated kinds; a zeroed field
        /// reads as AddressU32, not NotAllocated.
        /// </summary>
        NotAllocated = -1,
        AddressU32 = 0,
        Address = 1,
        AddressList = 2,
        AddressPwm32 = 3,
        AddressOli32 = 4,
        AddressListAudio = 5,
        AddressColour = 6
    }
    public enum NodeTypeEnum
    {
        /// <summary>
        /// Each Assigned kind is its Assignable kind plus 4: AssignableAddressNode 2 pairs with
        /// AssignedAddressNode 6, and AssignableOliU32Node 5 with AssignedOliU32Node 9.
        /// </summary>
        ModuleNode = 0,
        ConfigNode = 1,
        AssignableAddressNode = 2,
        AssignableU32Node = 3,
        AssignablePwmU32Node = 4,
        AssignableOliU32Node = 5,
        AssignedAddressNode = 6,
        AssignedU32Node = 7,
        AssignedPwmU32Node = 8,
        AssignedOliU32Node = 9
    }
    public enum UniqueModuleTypeEnum
    {
        SystemMemory = ModuleTypeEnum.mod_sysmem,
        Output = ModuleTypeEnum.mod_opbool,
        Device = ModuleTypeEnum.DEVICE,
        CanLib = ModuleTypeEnum.mod_vcan,
        Dummy = ModuleTypeEnum.mod_dummy,
        LoggingJSON = ModuleTypeEnum.LOGGINGJSON,
        Config = ModuleTypeEnum.mod_config,
        /// <summary>
        /// 74 matches no named ModuleTypeEnum member, so casting Notes to ModuleTypeEnum gives a
        /// value whose ToString is "74".
        /// </summary>
        Notes = 74
        
    }
    public interface IJSONType
    {
        /// <summary>
        /// Returns the interface type, so a caller needing the concrete class must cast the result.
        /// </summary>
        IJSONType Clone();
    }
}

namespace OBNOVO
{
    public interface IUndoableAction
    {
        string Description { get; }
        void Undo();

        void Redo();
    }
}
