/*
 * Reads unsigned 16-, 24- and 32-bit integers from any byte sequence at a given offset,
 * little-endian by default and big-endian on request. Each byte is fetched with ElementAt, so an
 * offset too near the end throws ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using System.Linq;

namespace GALLATRO.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// For bytes 0x34, 0x12 at the offset, little-endian gives 0x1234 and big-endian gives
        /// 0x3412.
        /// </summary>
        public static ushort ToUshort(this IEnumerable<byte> data, int offset, bool BigEndian = false)
        {
            if (!BigEndian)
                return (ushort)(data.ElementAt(offset) + (data.ElementAt(offset + 1) << 8));
            else
                return (ushort)(data.ElementAt(offset + 1) + (data.ElementAt(offset) << 8));
        }

        /// <summary>
        /// Builds the value from three bytes in the low 24 bits, so the top byte of the result is
        /// always zero.
        /// </summary>
        public static uint ToUInt24(this IEnumerable<byte> data, int offset, bool BigEndian = false)
        {
            if (!BigEndian)
                return (data.ElementAt(offset) + (uint)(data.ElementAt(offset + 1) << 8) + ((uint)data.ElementAt(offset + 2) << 16));
            else
                return (data.ElementAt(offset + 2) + (uint)(data.ElementAt(offset + 1) << 8) + ((uint)data.ElementAt(offset) << 16));
        }

        public static uint ToUInt32(this IEnumerable<byte> data, int offset, bool BigEndian = false)
        {
            if (!BigEndian)
                return (data.ElementAt(offset) + (uint)(data.ElementAt(offset + 1) << 8) + ((uint)data.ElementAt(offset + 2) << 16) + ((uint)data.ElementAt(offset + 3) << 24));
            else
                return (data.ElementAt(offset + 3) + (uint)(data.ElementAt(offset + 2) << 8) + ((uint)data.ElementAt(offset + 1) << 16) + ((uint)data.ElementAt(offset + 0) << 24));
        }
    }
}
