// Stand-in for the LZMA SDK's SevenZipHelper, which no package registry serves. It keeps the
// SDK helper's format (5 property bytes, the uncompressed length as 8 bytes little-endian, then
// the LZMA data) and hands the coding to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public static class SevenZipHelper
    {
        public static byte[] Compress(byte[] inputBytes)
        {
            MemoryStream body = new MemoryStream();
            byte[] properties;
            using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(), false, body))
            {
                lzma.Write(inputBytes, 0, inputBytes.Length);
                properties = lzma.Properties;
            }
            byte[] compressed = body.ToArray();
            MemoryStream output = new MemoryStream();
            output.Write(properties, 0, properties.Length);
            output.Write(BitConverter.GetBytes((long)inputBytes.Length), 0, 8);
            output.Write(compressed, 0, compressed.Length);
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] inputBytes)
        {
            byte[] properties = new byte[5];
            Array.Copy(inputBytes, properties, 5);
            long outSize = BitConverter.ToInt64(inputBytes, 5);
            MemoryStream input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13);
            byte[] output = new byte[outSize];
            using (LzmaStream lzma = new LzmaStream(properties, input, inputBytes.Length - 13, outSize))
            {
                int read = 0;
                while (read < outSize)
                {
                    int n = lzma.Read(output, read, (int)(outSize - read));
                    if (n == 0) break;
                    read += n;
                }
            }
            return output;
        }
    }
}
