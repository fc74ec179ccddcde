namespace OBNOVO
{
    /// <summary>
    /// Module type numbers (as in ModuleTypeEnum) and setting IDs that the static module ID rules
    /// read. The PTS numbering setting IDs are the ones the shipped definitions use.
    /// </summary>
    public static class ModuleInfo
    {
        public const int ID_NOT_SET = 65535;

        public const int KEY_NUM = (int)ModuleTypeEnum.mod_button;
        public const int NX_HANDSET_NUM = (int)ModuleTypeEnum.NX_HANDSET;
        public const int TELECONFIG_NUM = (int)ModuleTypeEnum.TELE;
        public const int PTS_NUM = (int)ModuleTypeEnum.BRANELOR_PTS;
        public const int PTS_SCREEN_NUM = (int)ModuleTypeEnum.BRANELOR_PTS24SCREEN;
        public const int BUTTON_NUM = (int)ModuleTypeEnum.BRANELOR_PTS24BUTTON;
        public const int FEATURE_NUM = (int)ModuleTypeEnum.BRANELOR_PTS_TEXT;

        public const int NX_HANDSET_ADDRESS_NUM = 10;
        public const int TELECONFIG_STATIC_IDS_CONFIG_NUM = 3;
        public const int PTS_NODE_NUM_CONFIG_NUM = 12;
        public const int PTS_SCREEN_NUM_CONFIG_NUM = 250;
        public const int PTS_FEATURE_FEATURE_NUM_CONFIG_NUM = 250;
    }

    public static class Generated
    {
        /// <summary>Modes of a PTS device, by size.</summary>
        public enum moduleMode
        {
            DEVICE_POCKET = 0,
            DEVICE_COMPACT = 1,
            DEVICE_REGULAR = 2,
            DEVICE_TABLET = 3
        }
    }
}
