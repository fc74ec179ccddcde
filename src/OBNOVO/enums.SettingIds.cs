namespace OBNOVO
{
    /// <summary>Keys of the tree icons that stand for connection kinds and states.</summary>
    public enum TypeImageTextEnum
    {
        Assignable,
        AssignableU32,
        AssignableSquareWave,
        AssignableAudio,
        AssignableColour,
        Check,
        defaultModule
    }

    /// <summary>Module kinds as the exporter names them.</summary>
    public enum MODULE_TYPE
    {
        NXE = ModuleTypeEnum.DEVICE,
        NUMERIC_STATUS = ModuleTypeEnum.mod_statnum,
        UPC = 220,
        INFORMATION = 221
    }

    /// <summary>Module kinds that connections between functions and outputs are checked against.</summary>
    public enum GALLATROModuleId
    {
        BUTTONS = ModuleTypeEnum.BRANELOR_PTS24BUTTON,
        SOURCES = ModuleTypeEnum.OUTPUTFUNCTION,
        OUTPUTS = ModuleTypeEnum.mod_opbool
    }

    /// <summary>Setting IDs of a master/slave output pair.</summary>
    public enum MasterSlaveVarID
    {
        Current = 31,
        SlaveIndex = 32
    }

    /// <summary>Modes of the PTS24 screen module.</summary>
    public enum MCSPTS24ScrenMode
    {
        StandAlone = 1
    }

    /// <summary>Parent ID given to the CANLib flag configs of a CAN module.</summary>
    public enum ConfigTypesEnum
    {
        CANLIB_FLAGS = 254
    }

    /// <summary>Numeric attributes of configs; CAN functions are offered below CustomAnimationInputAttribute.</summary>
    public enum enumNumAttribute
    {
        StatusAttribute = 253,
        StatusAttributePDA = 254,
        CustomAnimationInputAttribute = 255
    }

    /// <summary>Setting IDs read by the handset and PTS drawing.</summary>
    public static class SettingEnum
    {
        public const int HS_BTN_STYLE_ID = 1;
        public const int PTS_BTN_STYLE_ID = 1;
        public const int PTS_BTN_SELECTED_ACTIVE_BTN = 2;
    }

    /// <summary>Setting IDs of a PTS button's position and size.</summary>
    public static class ConfigEnum
    {
        public static class eID
        {
            public const int PtsButton_X = 18;
            public const int PtsButton_Y = 19;
            public const int PtsButton_Width = 20;
            public const int PtsButton_Height = 21;
        }
    }
}
