/*
 * Simple data holders carry device results and input/output settings between the device code and
 * the caller, with no logic beyond copying constructor arguments into properties. The exception is
 * LogInfo, which decodes a raw 32-byte block of eight little-endian 32-bit values from a received
 * byte buffer. OperationCompleteEventArgs bundles an operation, an optional pass/fail result and
 * free text into an event payload.
 */
using System;


using static DeviceComms.GALLATRODevice;

namespace DeviceComms
{
    /// <summary> Event args for passing information to the main form </summary>
    public class OperationCompleteEventArgs : EventArgs
    {
        public Operation Operation { get; set; }
        /// <summary>
        /// Nullable, so an event can be raised with no pass/fail outcome at all.
        /// </summary>
        public PassFail? PassFail { get; set; }
        public string Information { get; set; }

        public OperationCompleteEventArgs(Operation operation, PassFail? passfail, string information)
        {
            this.Operation = operation;
            this.PassFail = passfail;
            this.Information = information;
        }
    }

    public class LogInfo
    {
        public uint startupNxtLogId { get; set; }
        public uint startupNxtLogAdd { get; set; }
        public uint startupMrkAdd { get; set; }
        public uint startupUnMrkCnt { get; set; }
        public uint currentNxtLogId { get; set; }
        public uint currentNxtLogAdd { get; set; }
        public uint currentMrkAdd { get; set; }
        public uint currentUnMrkCnt { get; set; }

        /// <summary>
        /// Reads 32 bytes starting at index, so data must hold at least index + 32 bytes or an
        /// IndexOutOfRangeException is thrown. Each value is assembled least significant byte
        /// first; for example, bytes 0x01, 0x02, 0x00, 0x00 give 0x0201, which is 513.
        /// </summary>
        public LogInfo(byte[] data, uint index)
        {
            startupNxtLogId = data[index + 0] + ((uint)data[index + 1] << 8) + ((uint)data[index + 2] << 16) + ((uint)data[index + 3] << 24);
            startupNxtLogAdd = data[index + 4] + ((uint)data[index + 5] << 8) + ((uint)data[index + 6] << 16) + ((uint)data[index + 7] << 24);
            startupMrkAdd = data[index + 8] + ((uint)data[index + 9] << 8) + ((uint)data[index + 10] << 16) + ((uint)data[index + 11] << 24);
            startupUnMrkCnt = data[index + 12] + ((uint)data[index + 13] << 8) + ((uint)data[index + 14] << 16) + ((uint)data[index + 15] << 24);

            // The second 16 bytes hold the same four fields for the current values, in the same
            // order as the startup values above.
            currentNxtLogId = data[index + 16] + ((uint)data[index + 17] << 8) + ((uint)data[index + 18] << 16) + ((uint)data[index + 19] << 24);
            currentNxtLogAdd = data[index + 20] + ((uint)data[index + 21] << 8) + ((uint)data[index + 22] << 16) + ((uint)data[index + 23] << 24);
            currentMrkAdd = data[index + 24] + ((uint)data[index + 25] << 8) + ((uint)data[index + 26] << 16) + ((uint)data[index + 27] << 24);
            currentUnMrkCnt = data[index + 28] + ((uint)data[index + 29] << 8) + ((uint)data[index + 30] << 16) + ((uint)data[index + 31] << 24);
        }
    }

    public class OutputInfo
    {
        /// <summary>
        /// Signed byte, so the value is limited to the range -128 to 127.
        /// </summary>
        public sbyte pwm { get; set; }
        public uint frequency { get; set; }
        public byte index { get; set; }
        public byte hardwareIndex { get; set; }
        public bool opEnable { get; set; }


        /// <summary>
        /// Leaves every property at its default of zero or false.
        /// </summary>
        public OutputInfo()
        {
        }

        public OutputInfo(sbyte pwm, uint frequency, byte index, byte hwIndex, bool opEnable)
        {
            this.pwm = pwm;
            this.frequency = frequency;
            this.index = index;
            this.hardwareIndex = hwIndex;
            this.opEnable = opEnable;
        }
    }
    public class InputInfo
    {
        public byte hardwareIndex { get; set; }
        public byte index { get; set; }
        public InputMode mode { get; set; }
        public bool state { get; set; }


        /// <summary>
        /// The underlying values run 0, 1 and 2 in declaration order.
        /// </summary>
        public enum InputMode
        {
            IP_MODE_NOPULL = 0,
            IP_MODE_PULLUP,
            IP_MODE_PULLDOWN
        };


        public InputInfo()
        {
        }

        public InputInfo(byte hwIndex, byte index, byte mode, bool state)
        {
            this.hardwareIndex = hwIndex;
            this.index = index;
            // The cast does not check the range, so a mode byte above 2 yields an enum value with
            // no named member instead of an exception.
            this.mode = (InputMode)mode;
            this.state = state;
        }
    }





    public class InputFrequencyInfo
    {
        public byte index { get; set; }
        public uint frequency { get; set; }


        /// <summary>
        /// Leaves index and frequency at zero.
        /// </summary>
        public InputFrequencyInfo()
        {
        }

        public InputFrequencyInfo(byte index, uint frequency)
        {
            this.index = index;
            this.frequency = frequency;
        }
    }
}
