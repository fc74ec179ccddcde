/*
 * Reads a device's bus-reported description through the Windows SetupAPI; GetAvailableSerialPorts
 * stores it on each PortInfo. Also tells whether the OS is an NT release at version 6.0 or later,
 * which is the condition that lookup depends on. The structs and flags are laid out to marshal to
 * the native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace SerialPortTools
{
    public sealed class SerialPortDeviceInfo
    {
        public SerialPortDeviceInfo(){}

        /// <summary>
        /// cbSize must hold the marshalled size before the enumeration call. That size is 32 bytes
        /// in a 64-bit process and 28 in a 32-bit one, because of the IntPtr.
        /// </summary>
        private struct SP_DEVINFO_DATA
        {
            public Int32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }

        private struct DEVPROPKEY
        {
            public Guid fmtid;
            public UInt32 pid;
        }

        /// <summary>
        /// Only PRESENT, ALLCLASSES and DEVICEINTERFACE are combined below.
        /// </summary>
        [Flags]
        private enum DIGCF : uint
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet,
                                                    UInt32 MemberIndex,
                                                    ref SP_DEVINFO_DATA DeviceInfoData);

        /// <summary>
        /// CharSet.Unicode passes Enumerator as UTF-16 and binds to the wide entry point.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(IntPtr ClassGuid, String Enumerator,
                                                        IntPtr hwndParent, DIGCF Flags);

        [DllImport("setupapi.dll")]
        private static extern Boolean SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDevicePropertyW", SetLastError = true)]
        private static extern Boolean SetupDiGetDeviceProperty(IntPtr DeviceInfoSet,
                                                               ref SP_DEVINFO_DATA DeviceInfoData,
                                                               ref DEVPROPKEY propertyKey,
                                                               out Int32 propertyType,
                                                               IntPtr propertyBuffer,
                                                               Int32 propertyBufferSize,
                                                               out Int32 requiredSize,
                                                               Int32 flags);

        /// <summary>
        /// Built again on each access. pid and fmtid together name the property to read.
        /// </summary>
        private static DEVPROPKEY DEVPKEY_Device_BusReportedDeviceDesc
        {
            get
            {
                DEVPROPKEY propKey = new DEVPROPKEY();
                propKey.pid = 0x00000004;
                propKey.fmtid = new Guid(0x540b947e, 0x8b40, 0x45bc, 0xa8, 0xa2, 0x6a, 0x0b, 0x89, 0x4c, 0xbd, 0xa2);
                return propKey;
            }
        }

        /// <summary>
        /// Builds a device set using the PnP device ID as the enumerator and takes its first
        /// member. It reads the property in two calls, one to get the size and one to fill a buffer
        /// of that size. Returns null if the set cannot be created, an empty string if there is no
        /// member or the read fails, and otherwise the UTF-16 text.
        /// </summary>
        public static string GetBusReportedDescription(string pnpDeviceId)
        {
            string retVal = "";
            IntPtr hDevInfo = SetupDiGetClassDevs(IntPtr.Zero, pnpDeviceId, IntPtr.Zero,
                                       DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_ALLCLASSES | DIGCF.DIGCF_DEVICEINTERFACE);

            // -1 is the invalid-handle value that SetupDiGetClassDevs returns on failure.
            if (hDevInfo == (IntPtr)(-1)) return null;

            SP_DEVINFO_DATA devInfo = new SP_DEVINFO_DATA();
            devInfo.cbSize = Marshal.SizeOf(devInfo);

            if (SetupDiEnumDeviceInfo(hDevInfo, 0, ref devInfo))
            {
                DEVPROPKEY propKey = DEVPKEY_Device_BusReportedDeviceDesc;
                Int32 propertyType;
                Int32 requiredSize = 0;

                // Get Buffer size.
                SetupDiGetDeviceProperty(hDevInfo, ref devInfo, ref propKey, out propertyType, IntPtr.Zero, 0, out requiredSize, 0);

                // Allocate unmanaged buffer.
                IntPtr propertyBuffer = Marshal.AllocHGlobal(requiredSize);

                try
                {
                    if (SetupDiGetDeviceProperty(hDevInfo, ref devInfo, ref propKey, out propertyType, propertyBuffer, requiredSize, out requiredSize, 0))
                    {
                        retVal = Marshal.PtrToStringUni(propertyBuffer);
                    }
                }
                finally
                { 
                    // To avoid memory leak, release memory.
                    Marshal.FreeHGlobal(propertyBuffer);
                }
            }

            // Every path that created a device set reaches this line, so the set is always freed.
            SetupDiDestroyDeviceInfoList(hDevInfo);

            return retVal;
        }

        /// <summary>
        /// Returns false on non-NT platforms and below version 6.0. For example, 5.1 compares lower
        /// and gives false, while 6.1 gives true.
        /// </summary>
        public static bool IsOSVistaOrHiger
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return false;
                if (Environment.OSVersion.Version.CompareTo(new Version(6, 0)) < 0)
                    return false;

                return true;
            }
        }
    }
}
