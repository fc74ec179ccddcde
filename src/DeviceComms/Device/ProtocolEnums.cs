using OBNOVO;
using System.Runtime.Remoting.Messaging;

namespace DeviceComms.Device
{
    /// <summary>
    /// Packet codes are the first byte of a link frame and must match the firmware, so existing
    /// values cannot be renumbered. Values are not in numeric order, so check for clashes when
    /// adding one.
    /// </summary>
    internal enum pkt
    {
        pktEcho = 0x01,
        pktACK = 0x06,
        pktNACK = 0x15,			// Negatively ACKed. Not understood, bad request or the like. Device should still respond in some way

        // -- identity and Capability of device --------------------------
        pktDeviceDescriptorReq = 0x20,
        pktDeviceDescriptorRet = 0x21,
        pktDeviceReset = 0x22,
        pktSettingsReq2 = 0x25,
        pktSettings2 = 0x26,
        pktSettingsLoadDefaults = 0x27,
        pktConfigDescriptorReq = 0x2E,
        pktConfigDescriptorRet = 0x2F,
        pktProcessesDisable = 0x2A,

        // Rework filer transfer
        pktFileReq              = 0x32,
        /// <summary>
        /// V3 request kept beside the older one, so both numbers stay reserved.
        /// </summary>
        pktFileV3Req            = 0x38,
        pktFileHdr              = 0x30,
        pktFileHdrV2            = 0x37, 
        pktFileDataReq          = 0x70,
        pktFileData             = 0x31,
        pktFileEOT              = 0x71,
        pktFileDelete           = 0x36,

        // -- Device firmware flash relate -------------------------------
        pktFlashSectorsEraseReq = 0x33,		// This will clear out all the settings to defaults. A comm reset may be needed to make the device report the right descriptor stuff
        /// <summary>
        /// Busy reply means the erase is still running, so the caller waits and asks again rather
        /// than treating it as a failure.
        /// </summary>
        pktFlashSectorsEraseBsy = 0x34,		// response Erase is ongoing perhaps retry. Yield some time
        pktFlashSectorsEraseDone = 0x35,		// response Erase is done

        // -- Device Storage --
        pktFlashDescriptorReq = 0x40,
        pktFlashDescriptorRet = 0x41,
        pktFlashDescriptorSet = 0x42,

        // -- Log --
        pktLogDescriptorReq = 0x48,
        pktLogDescriptorRet = 0x49,

        // -- Firmware --
        pktFlashFirmwareDescriptorReq = 0x50,
        pktFlashFirmwareDescriptorRet = 0x51,

        // TCP
        pktDeviceInitTCP = 0x60,
        pktDeviceInitTCPRet = 0x61,
        /// <summary>
        /// Three-step setup: init, init reply, then complete, which the client acknowledges before
        /// the TCP link counts as established.
        /// </summary>
        pktDeviceInitTCPComplete = 0x62, //Server ACK, Client return ACK to make TCP connection established
        pktLogsReq = 0x63,
        pktLogsRet = 0x64,
        pktLogsMarkRead = 0x68,
        pktDeviceTCPAlive = 0x67,
        pktConfigSettingUpdate = 0x65,
        pktStatusReq = 0x66,
        /// <summary>
        /// Status replies stream as updates until the status EOT code ends the sequence.
        /// </summary>
        pktStatusUpdate = 0x77,
        pktStatusEOT = 0x78,
        pktRTCUpdateReq = 0x7B,
        pktRTCReq = 0x79,
        pktRTCRet = 0x7A,
        pktDBGAttach = 0xD1,
        pktDBGRTCStatus = 0xD2,
        pktDBGRTCSetLocal = 0xD3,
        pktDBGToDev = 0xDA,
        pktDBGFromDev = 0xDB,

        /// <summary>
        /// Transfer block mirrors the file block: header, data request, data, EOT, plus a maintain
        /// packet.
        /// </summary>
        pktTransHdr = 0xE0,
        pktTransDataReq = 0xE1,
        pktTransData = 0xE2,
        pktTransMaintain = 0xE4,
        pktTransEOT = 0xE3,

        pktScreenShotReq = 0xEA,

        pktModuleHierarchyReq = 0xD8,
        pktModuleReq = 0xD9,

        pktModuleJSONReq = 0xDD,
        pktFlashDataReq = 0xDC,

        /// <summary>
        /// Files-info codes sit out of order at 0x23 to 0x29, between descriptor and file codes.
        /// </summary>
        pktFlashFilesInfoReq = 0x23,
        pktFlashFilesInfoRet = 0x24,
        pktFlashFilesInfoV3Req = 0x29,
        pktFlashFilesInfoV3Ret = 0x28,

        // Names the device routines use for the codes above.
        pktAck = pktACK,
        pktDevInfoReq = pktDeviceDescriptorReq,
        pktDevInfo = pktDeviceDescriptorRet,
        pktDevReset = pktDeviceReset,
        pktConfigInfoReq = pktConfigDescriptorReq,
        pktConfigInfo = pktConfigDescriptorRet,
        pktFlashInfoReq = pktFlashDescriptorReq,
        pktFlashInfo = pktFlashDescriptorRet,
        pktFlashPartitionsSet = pktFlashDescriptorSet,
        pktLogsLogsInfoReq = pktLogDescriptorReq,
        pktLogsLogsInfo = pktLogDescriptorRet,
        pktFlashFirmwareInfoReq = pktFlashFirmwareDescriptorReq,
        pktFlashFirmwareInfo = pktFlashFirmwareDescriptorRet,
        pktFlashFilesInfo = pktFlashFilesInfoRet,
        pktFlashFilesInfoReqV3 = pktFlashFilesInfoV3Req,
        pktFlashFilesInfoV3 = pktFlashFilesInfoV3Ret,
        pktFileDataSend = pktFileData,
        pktDataReq = pktTransDataReq,
        pktLogsRead = pktLogsMarkRead,
        pktSysIdentify = pktDeviceInitTCP,
        pktSysIdentifyHardware = pktDeviceInitTCPRet,
        pktSysIdentifyComplete = pktDeviceInitTCPComplete,
        pktSysIdentifyRTC = pktRTCReq,
        pktSysIdentifyRTCTime = pktRTCRet,
        pktNotify = pktStatusUpdate,
        pktNotifyRequest = pktStatusReq,
        pktAttachDebugger = pktDBGAttach,
        pktLogsClear = 0x69,
        pktBootVersionBootloader = 0x6A
    }

    /// <summary>
    /// Ordinal order is the firmware's module numbering starting at SYSTEM_MEM = 0, so inserting a
    /// member shifts every later value. MODULE_COUNT is the number of kinds, not a module.
    /// </summary>
    internal enum cfgModuleTypes
    {
        SYSTEM_MEM, /* Programmer visible system memory */
        MODULE_AND,     /* Start of modules */
        MODULE_OR,
        MODULE_IPMOM,
        MODULE_TAP,
        MODULE_OPBOOL,
        MODULE_DEVICE,
        MODULE_SHOWER,
        MODULE_HYGIENE,
        MODULE_LOCKOUTROLL,
        MODULE_CONFIG,
        MODULE_AREA,
        MODULE_FLUSH,
        MODULE_CMD,
        MODULE_WATCH,
        MODULE_DLYSCHED,
        MODULE_EXTCAN300,
        MODULE_DUMMY,
        MODULE_MEMMAP,
        MODULE_EVENTSCHED,
        MODULE_IRWALKAWAY,
        MODULE_FROMMODBUS, /* MODBUS Slave RTU Module */
        MODULE_TOMODBUS, /* MODBUS Master RTU Module */
        MODULE_SIREN,
        MODULE_RUNLOCK,
        MODULE_HANDSET,
        MODULE_BUTTON,
        MODULE_VEHICLECAN,
        MODULE_TIMER,
        MODULE_SPLITCHARGER,
        MODULE_POWERMETER,
        MODULE_PURGE,
        MODULE_ETAP,
        MODULE_IPANA,
        MODULE_STATNUM,
        MODULE_LOCKOUTLEG,
        MODULE_LIGHT,
        MODULE_SOCKET,
        MODULE_COUNT
    };
}
