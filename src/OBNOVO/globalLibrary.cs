namespace OBNOVO
{
    /// <summary>
    /// Module type and mode numbers of the global output functions whose "Channel" config offers
    /// channels A to L: type 43 in its lightbar editor mode 4, as frmLightbarGUI picks them.
    /// </summary>
    public static class globalLibrary
    {
        public enum eModuleType : byte
        {
            mtLatching36 = 43,
        }

        public enum eLatchingMode : uint
        {
            EnableMultiple = 4,
        }
    }
}
