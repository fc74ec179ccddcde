/*
 * Converts a string to ASCII bytes and appends one trailing zero byte.
 */
using System;
using System.Text;

namespace OBNOVO
{
    public static class MemoryExtensions
    {
        public static byte[] ToBytesNullTerminated(this string value)
        {
            return Encoding.ASCII.GetBytes(value + '\0');
        }
    }
}
