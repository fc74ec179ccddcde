/*
 * Packs a schedule entry into one 32-bit word (bit 31 enabled, bit 30 on/off, low bits the time)
 * and unpacks those fields again. Instances hold the three parts and render the packed word as hex
 * or as a 32-character binary string.
 */
using System;
using System.Linq;

namespace OBNOVO
{
    class ScheduleTimes
    {
        public uint enabled { get; set; }
        public uint onoff { get; set; }
        public uint time { get; set; }

        public ScheduleTimes()
        {
            enabled = 0;
            onoff = 0;
            time = 0;
        }

        public ScheduleTimes(uint Enabled, uint OnOff, uint Time)
        {
            enabled = Enabled;
            onoff = OnOff;
            time = Time;
        }

        public static uint getTime(uint enabled, uint OnOff, uint time)
        {
            // For example, enabled 1, on/off 0 and time 100 give 0x80000064; the flags are added
            // after shifting, so a time below bit 30 leaves them as given.
            return time + (OnOff << 30) + (enabled << 31);
        }

        public static uint getScheduleTimeFromHexString(string Hex)
        {
            return Convert.ToUInt32(Converters.ReturnUsableValueByType(Hex, "U32", true));
        }
        public string ToHexString()
        {
            return "0x" + getTime(enabled, onoff, time).ToString("X8");
        }

        public string ToBinary()
        {
            return " Bin: " + getBinaryTime(enabled, onoff, time);
        }

        public static string getBinaryTime(uint enabled, uint OnOff, uint time)
        {
            return hex2binary(getTime(enabled, OnOff, time).ToString("X8"));
        }
        public static string hex2binary(string hexvalue)
        {
            // Each hex digit becomes four zero-padded bits, e.g. "A" gives "1010", so the
            // eight-digit form from getBinaryTime yields 32 characters.
            return string.Join(String.Empty,
                  hexvalue.Select(
                    c => Convert.ToString(Convert.ToUInt32(c.ToString(), 16), 2).PadLeft(4, '0')).ToArray());
        }
        public static uint getTimeOnOff(uint time)
        {
            return (time & 0x40000000) >> 30;
        }

        public static uint getTimeValue(uint time)
        {
            // Only the low 17 bits are returned, so bits 17 to 29 are dropped.
            return time & 0x1FFFF;
        }

        /// <summary>
        /// Sets the bit, so a word already enabled stays enabled.
        /// </summary>
        public static uint setTimeEnabled(uint time)
        {
            return time | (1u << 31);
        }

        public static uint getTimeEnabled(uint time)
        {
            return (time & 0x80000000) >> 31;
        }
    }
}
