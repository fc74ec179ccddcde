/*
 * Read an ASCII string from a byte array, stopping at the first zero byte.
 */
using System.Text;

namespace OBNOVO
{
    public static class SettingsExtensions
    {
        public static string ToNullTerminatingString(this byte[] data, int startIndex, int maxDataLength)
        {
            int i;

            // At most maxDataLength - 1 bytes are read, so a maxDataLength of 1 or less yields an
            // empty string.
            for (i = 0; i < maxDataLength - 1; i++)
            {
                if (data[startIndex + i] == 0)
                {
                    break;
                }
            }
            return System.Text.Encoding.ASCII.GetString(data, startIndex, i);
        }

        public static string ToNullTerminatingString(this byte[] data, int startIndex)
        {
            int i;

            // Without a zero byte, the string runs to the end of the array.
            for (i = 0; startIndex + i < data.Length; i++)
            {
                if (data[startIndex + i] == 0)
                {
                    break;
                }
            }
            return System.Text.Encoding.ASCII.GetString(data, startIndex, i);
        }
    }
}
