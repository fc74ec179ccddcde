/*
 * Declares the result codes reported by device, memory and DTP operations, and the numbering of
 * processes that can be stopped; none of the enums carries behaviour.
 */
namespace DeviceComms.Device
{
    enum DeviceResultEnum
    {
        OK,
        NOSPACE,
        BUSY,
        TIMEOUT,
        UNKNOWN,
        CRCFAIL
    }

    enum MemoryResultEnum
    {
        OK,
        CRCError,
        Invalid,
        Busy,
        OverwriteError,
        NoSpace,
        NotFound,
        UpgradeRequired
    }

    enum DTPResultEnum
    {
        OK,
        UnknownDTP,
        CRCInvalid,
        Busy,
        Timeout,
        NULL,
        OutOfRange,
        Cancelled,
        Fail
    }

    enum StoppableProcessesEnum
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero value names no process.
        /// </summary>
        Configuration = 1,
    }
}
