using System;
using System.Collections.Generic;
using System.Linq;

namespace modulePacketNamespace
{
    /// <summary>
    /// A frame is 1 STX byte, 3 length bytes, 1 XOR byte, the payload, 2 CRC bytes and 1 ETX byte,
    /// so its total length is the payload length plus 8.
    /// </summary>
    public static class ModulePacket
    {
        /// <summary>
        /// Removes the 5-byte header and 3-byte trailer. A null input gives null. Input shorter
        /// than 8 bytes throws.
        /// </summary>
        public static byte[] GetModuleData(byte[] data)
        {
            if (data != null)
            {
                byte[] bufferToAddTo = new byte[data.Length - 8];
                Array.Copy(data, 5, bufferToAddTo, 0, bufferToAddTo.Length);
                return bufferToAddTo;
            }
            return null;
        }
        /// <summary>
        /// Only the first valid frame in each buffer is taken. Buffers without one add nothing to
        /// the result.
        /// </summary>
        public static List<byte[]> GetModules(List<byte[]> data)
        {
            List<byte[]> modules = new List<byte[]>();
            byte[] moudle = null;
            foreach (byte[] bArray in data)
            {
                moudle = GetModuleData(FindNextEncodedModuleData(bArray, 0));
                if (moudle != null)
                {
                    modules.Add(moudle);
                }
            }
            return modules;
        }
        public static byte[] FindNextModuleData(byte[] data, ref int offset)
        {
            byte[] edata;
            edata = FindNextEncodedModuleData(data, offset);
            if (edata == null)
                return null;
            byte[] bufferToAddTo = new byte[edata.Length - 8];
            Array.Copy(edata, 5, bufferToAddTo, 0, bufferToAddTo.Length);
            // The offset moves past the end of the found frame, so repeated calls walk successive
            // frames.
            offset = IndexOfFrame(data, edata, offset) + edata.Length;
            return bufferToAddTo;
        }
        private static int IndexOfFrame(byte[] data, byte[] frame, int offset)
        {
            for (int i = offset; i + frame.Length <= data.Length; ++i)
            {
                int j = 0;
                while (j < frame.Length && data[i + j] == frame[j])
                    ++j;
                if (j == frame.Length)
                    return i;
            }
            return offset;
        }
        

/// <summary>
/// Search for the beginning Encoded Module Packet.
/// Meaning :02XXXXXXKKCCCCCCCCCC...CCCCCCCCCCCCCC03
/// Where:
///     02 is a Start Bit
///     XXXXXX is a 24bit Length (Includes All STX ETX Checksum and CRC!!) (3Bytes)
///     KK is 8bit XOR of the prevoius 3 Bytes (1Byte)
///     CCCCCCCCCC...CCCCCCCCCC is original MSG DATA
///     CCCC is 16bit CRC (2Bytes)
///     03 is End Bit
/// This function searches a list of bytes for the START bit of an encoded BRANELOR packet.
/// This is useful for firmware response in Smart Readers, this function is used in firmware responses in XR and cDeca which use Module Packet Communication.
/// </summary>
/// <param name="data">Input data list.</param>
/// <param name="offset">Offset to where to start search from.</param>
/// <returns>Returns null if no Valid start of packet is found, otherwise the packet is returned</returns>
        public static byte[] FindNextEncodedModuleData(byte[] data, int offset) 
        {
            byte[] frame;
            bool STXfound = false;
            int tempObjectSize = 0;
            byte tempCRC8;
            int i1 = offset;
            // Every failed check moves the start one byte forward. The loop ends with null once
            // fewer than 5 bytes remain.
            while (true)
            {
                while (!STXfound)
                {
                    // Five bytes are needed to read the STX, the length and the XOR byte.
                    if ((data.Length - i1) >= 5)
                    {
                        if (data[i1] == 0x02)
                        {
                            tempCRC8 = 0x00;
                            // The three length bytes XORed with the check byte give zero only when
                            // the check byte is their XOR.
                            for (int i2 = 1; i2 < 5; ++i2)
                            {
                                tempCRC8 = xor_ccitt_update(tempCRC8, data[i1 + i2]);
                            }
                            if (tempCRC8 == 0x00 && (data[i1 + 1] + (data[i1 + 2] << 8) + (data[i1 + 3] << 16)) >= 8)
                            {
                                STXfound = true;
                                // The length is 24-bit little-endian. Bytes 0x0A 0x00 0x00 give
                                // 10, which is a 2-byte payload.
                                tempObjectSize = data[i1 + 1] + (data[i1 + 2] << 8) + (data[i1 + 3] << 16);
                            }
                            else
                            {
                                i1 += 1;
                            }
                        }
                        else
                        {
                            i1 += 1;
                        }
                    }
                    else
                        return null;
                }
                // The whole frame must fit in the remaining data. Otherwise the search resumes one
                // byte later.
                if ((data.Length - i1) >= (tempObjectSize))
                {
                    if (data[i1 + tempObjectSize - 1] == 0x03)
                    {
                        ushort crc = 0;
                        ushort crcData, crcFlipped;
                        // The CRC covers the payload only, from index 5 up to the frame size minus
                        // 4.
                        for (int i4 = 5; i4 < (tempObjectSize - 2 - 1); ++i4)
                        {
                            crc = crc_ccitt_update(crc, data[i1 + i4]);
                        }
                        // The CRC is accepted in either byte order. The encoder writes the high
                        // byte first, which matches crcFlipped.
                        crcData = (ushort)(data[i1 + tempObjectSize - 3] + (data[i1 + tempObjectSize - 2] << 8));
                        crcFlipped = (ushort)((data[i1 + tempObjectSize - 2] << 0) + (data[i1 + tempObjectSize - 3] << 8));
                        if ((crc == crcData) || (crc == crcFlipped))
                        {
                            frame = new byte[tempObjectSize];
                            Array.Copy(data, i1, frame, 0, frame.Length);
                            return frame;
                        }
                        else
                        {
                            i1 += 1;
                            STXfound = false;
                        }
                    }
                    else
                    {
                        i1 += 1;
                        STXfound = false;
                    }
                }
                else
                {
                    i1 += 1;
                    STXfound = false;
                }
            }
        }
        

/// <summary>
/// Encodes a normal data response into BRANELOR Module Packet.
/// Meaning :02XXXXXXKKCCCCCCCCCC...CCCCCCCCCCCCCC03
/// Where:
///     02 is a Start Bit
///     XXXXXX is a 24bit Length (Includes All STX ETX Checksum and CRC!!) (3Bytes)
///     KK is 8bit XOR of the prevoius 3 Bytes (1Byte)
///     CCCCCCCCCC...CCCCCCCCCC is original MSG DATA
///     CCCC is 16bit CRC (2Bytes)
///     03 is End Bit
/// This is useful for firmware response in Smart Readers, this function is used in firmware responses in XR and cDeca which use Module Packet Communication.
/// </summary>
/// <param name="data">Input data.</param>
/// <returns>Returns the encoded packet</returns>
        public static byte[] EncodeModulePacket(byte[] data)
        {
            // The length field holds payload plus 8 in 24 bits. A 2-byte payload gives 0x0A 0x00
            // 0x00 with XOR byte 0x0A.
            List<byte> bufferedData = new List<byte>();
            bufferedData.Add(0x02);
            bufferedData.Add((byte)(data.Length + 8));
            bufferedData.Add((byte)((data.Length + 8) >> 8));
            bufferedData.Add((byte)((data.Length + 8) >> 16));
            byte tempByte = 0x00;
            for (int i = 1; i < bufferedData.Count; ++i)
                tempByte = xor_ccitt_update(tempByte, bufferedData[i]);
            bufferedData.Add((byte)tempByte);
            for (int i = 0; i < data.Length; ++i)
                bufferedData.Add(data[i]);
            ushort crc = 0x00;
            // The CRC starts at index 5 so it covers the payload only, as the decoder expects.
            for (int i = 5; i < bufferedData.Count; ++i)
                crc = crc_ccitt_update(crc, bufferedData[i]);
            // The high byte is written first.
            bufferedData.Add((byte)(crc >> 8));
            bufferedData.Add((byte)crc);
            bufferedData.Add(3);
            return bufferedData.ToArray();
        }
        /// <summary>
        /// Runs the CRC over every byte of the array.
        /// </summary>
        public static ushort CheckCRC(byte[] finalArray)
        {
            ushort tempCRC = 0;
            for (int i = 0; i < finalArray.Length; ++i)
                tempCRC = crc_ccitt_update(tempCRC, finalArray[i]);
            return tempCRC;
        }
        /// <summary>
        /// Runs the CRC over all but the last two bytes, leaving out a trailing CRC.
        /// </summary>
        public static ushort CalcCRC(byte[] finalArray)
        {
            ushort tempCRC = 0;
            for (int i = 0; i < (finalArray.Length - 2); ++i)
                tempCRC = crc_ccitt_update(tempCRC, finalArray[i]);
            return tempCRC;
        }
        /// <summary>
        /// Byte-wise 16-bit CRC update. The callers here start from 0.
        /// </summary>
        public static ushort crc_ccitt_update(ushort crc, byte data)
        {
            data ^= (byte)crc;
            data ^= (byte)(data << 4);
            return (ushort)(((data << 8) | ((byte)(crc >> 8))) ^ ((byte)(data >> 4)) ^ (data<<3));
        }
        public static byte xor_ccitt_update(byte xor, byte data)
        {
            return (byte)(xor ^ data);
        } 
    }
}
