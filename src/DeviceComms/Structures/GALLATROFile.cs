/*
 * Packs a payload into a self-describing file with a 25-byte header and a trailing two-byte CRC,
 * and unpacks it again. Encode chooses the format-2 or format-3 writer. Both store a little-endian
 * total size, the format version, an inverted flags byte, a Unix-seconds timestamp, a type byte
 * and a CRC over the header, and format 3 adds a header-size field and a 16-byte MD5 block of the
 * payload before the payload. Decode checks the header CRC, then dispatches on byte 4 to the
 * matching reader, which checks the trailing CRC and fills a new instance. An instance keeps the
 * payload, its type and version, and for version 3 an MD5 that the Version setter recomputes.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Permissions;
using SerialPortTools;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Core;



namespace DeviceComms.Structures
{
    public class GALLATROFile
    {
        //GALLATRO File
        public byte[] _Encoded;
        public byte[] _Data;
        private byte _Version;
        /// <summary>
        /// Format version used by the constructor that takes no version.
        /// </summary>
        public const byte LatestVersion = 3;

        public byte Version
        {
            get
            {
                return _Version;
            }
            set
            {
                // Only a change triggers work: moving to version 3 or later hashes UnencodedData,
                // so the payload must already be set, and lower versions clear the checksum.
                if (_Version != value)
                {
                    _Version = value;
                    if (_Version >= 3)
                        MD5Checksum = GetMD5(UnencodedData);
                    else
                        MD5Checksum = null;
                }
            }
        }
        /// <summary>
        /// Stored inverted in header byte 5; the encoders write 0xFF there, which decodes to 0.
        /// </summary>
        public byte Flags
        {
            get;
            protected set;
        }

        public String Date
        {
            get;
            protected set;
        }
        public String Time
        {
            get;
            protected set;
        }
        public TypeEnum Type
        {
            get;
            protected set;
        }

        /// <summary>
        /// 16-byte MD5 of the payload for version 3, null below it; for decoded files it holds the
        /// value stored in the file rather than a recomputed one.
        /// </summary>
        public byte[] MD5Checksum
        {
            get;
            protected set;
        }

        public byte[] UnencodedData
        {
            get
            {
                return _Data;
            }
            protected
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// Bit values that can be combined.
        /// </summary>
        [Flags]
        public enum Options
        {
            Valid = 1,
            Obsolete = 2
        }

        /// <summary>
        /// Written as a single byte at header offset 14; Decode casts that byte without checking it
        /// against these names.
        /// </summary>
        public enum TypeEnum
        {
            Configuration,
            FilesInfo,
            FirmwareEhex,
            FirmwareEbin,
            Audio,
            T4Firmware,
            Resource,
            SirenTones,
            Icon,
            Image,
            FirmwareEbinV2,
            DeviceConfig,
            Unknown = 255
        }



        public GALLATROFile()
        {

        }


        /// <summary>
        /// The payload is assigned before Version because the Version setter hashes the payload
        /// when the version is 3 or above.
        /// </summary>
        public GALLATROFile(byte[] unencodedData, TypeEnum type)
        {
            this.Type = type;

            this.UnencodedData = unencodedData;
            this.Version = LatestVersion;
        }

        public GALLATROFile(byte[] unencodedData, TypeEnum type, byte version)
        {
            this.UnencodedData = unencodedData;
            this.Type = type;
            this.Version = version;
        }


        /// <summary>
        /// Copies from a decoded instance; _Data is set before Version so the setter's MD5 step has
        /// a payload, and MD5Checksum is then overwritten with the stored value.
        /// </summary>
        public GALLATROFile(byte[] encodedData)
        {
            GALLATROFile decodedFile = Decode(encodedData);

            this._Data = decodedFile.UnencodedData;
            this.Type = decodedFile.Type;
            this.Version = decodedFile.Version;
            this.Flags = decodedFile.Flags;
            this.Date = decodedFile.Date;
            this.Time = decodedFile.Time;
            this.MD5Checksum = decodedFile.MD5Checksum;

        }

        private static GALLATROFile DecodeV2(byte[] data)
        {
            GALLATROFile newFile = new GALLATROFile();
            UInt16 crc = 0;
            // The CRC run over the payload plus its two trailing CRC bytes must come out as zero;
            // Decode has already checked the header.
            for (int i = 25; i < data.Length; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, data[i]);
            }
            if (crc != 0)
            {
                throw new ArgumentException("Checksum failure");
            }
            // Goes through the Version setter; with version 2 no MD5 is computed.
            newFile.Version = data[4];
            newFile.Flags = (byte)~data[5];
            Int64 timeStamp = 0;
            // Bytes 6 to 13 hold the Unix-seconds timestamp, least significant byte first, as the
            // encoders write it.
            for (int i = 0; i < 8; i++)
            {
                timeStamp += (Int64)(data[6 + i] << (8 * i));
            }
            newFile.Date = DateTimeOffset.FromUnixTimeSeconds(timeStamp).DateTime.ToString("dd MMM yyyy");
            newFile.Time = DateTimeOffset.FromUnixTimeSeconds(timeStamp).DateTime.ToString("HH:mm:ss");
            newFile.Type = (TypeEnum)data[14];
            // The format-2 payload sits between the 25-byte header and the two CRC bytes, so its
            // length is the total minus 27.
            byte[] dataData = new byte[data.Length - 27];
            System.Array.Copy(data, 25, dataData, 0, dataData.Length);
            newFile._Data = dataData;
            return newFile;
        }


        private static GALLATROFile DecodeV3(byte[] data)
        {
            GALLATROFile newFile = new GALLATROFile();
            UInt16 crc = 0;
            for (int i = 25; i < data.Length; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, data[i]);
            }
            if (crc != 0)
            {
                throw new ArgumentException("Checksum failure");
            }
            // Sets the field directly so the Version setter does not try to hash the still-empty
            // payload; the MD5 is taken from the file below.
            newFile._Version = data[4];
            newFile.Flags = (byte)~data[5];
            UInt16 headerSize = (UInt16)(data[15] + (data[16] << 8));
            UInt32 fileSize = (UInt32)(data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24));
            // Rejects data too short for the header, the MD5 block and the CRC (43 bytes), a size
            // field larger than the buffer, or a header block too big to leave room for the 27
            // fixed bytes.
            if (data.Length < 25 + 16 + 2 || fileSize > (UInt32)data.Length || (UInt32)headerSize + 27 > fileSize)
            {
                throw new ArgumentException("Invalid file or header size");
            }
            Int64 timeStamp = 0;
            for (int i = 0; i < 8; i++)
            {
                timeStamp += (Int64)(data[6 + i] << (8 * i));
            }
            newFile.Date = DateTimeOffset.FromUnixTimeSeconds(timeStamp).DateTime.ToString("dd MMM yyyy");
            newFile.Time = DateTimeOffset.FromUnixTimeSeconds(timeStamp).DateTime.ToString("HH:mm:ss");
            newFile.Type = (TypeEnum)data[14];
            byte[] md5 = new byte[16];
            Array.Copy(data, 25, md5, 0, md5.Length);
            newFile.MD5Checksum = md5;
            // Example: a 100-byte payload gives fileSize 143 and headerSize 16, so the payload is
            // bytes 41 to 140 and the CRC bytes are 141 and 142.
            byte[] dataData = new byte[fileSize - headerSize - 27];
            System.Array.Copy(data, 25 + headerSize, dataData, 0, dataData.Length);
            newFile._Data = dataData;
            return newFile;
        }


        private static byte[] EncodeV2(byte[] data, TypeEnum type)
        {
            // 27 is the 25-byte header plus two trailing CRC bytes; a 10-byte payload gives 37
            // bytes, with the payload at 25 to 34.
            UInt32 fileSize = (UInt32)(data.Length + 27);
            Int64 timeStamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            byte[] encoded = new byte[fileSize];
            encoded[0] = (byte)(fileSize);
            encoded[1] = (byte)(fileSize >> 8);
            encoded[2] = (byte)(fileSize >> 16);
            encoded[3] = (byte)(fileSize >> 24);
            encoded[4] = 2;
            // Flags byte written as 0xFF, which Decode reads back as flags 0.
            encoded[5] = 0xFF;
            for (int i = 0; i < 8; i++)
            {
                encoded[6 + i] = (byte)(timeStamp >> (8 * i));
            }
            encoded[14] = (byte)type;
            for (int i = 15; i < 23; i++)
            {
                encoded[i] = 0xFF;
            }
            UInt16 crc = 0;
            // The header CRC covers bytes 0 to 22 and is stored low byte first at 23 and 24.
            for (int i = 0; i < 23; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, encoded[i]);
            }
            encoded[23] = (byte)(crc);
            encoded[24] = (byte)(crc >> 8);
            System.Array.Copy(data, 0, encoded, 25, data.Length);
            crc = 0;
            // The trailing CRC covers only the payload.
            for (int i = 0; i < data.Length; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, data[i]);
            }
            encoded[fileSize - 2] = (byte)(crc);
            encoded[fileSize - 1] = (byte)(crc >> 8);
            return encoded;
        }


        private static byte[] EncodeV3(byte[] data, TypeEnum type)
        {
            // The extra header block is exactly the size of the 16-byte MD5.
            UInt16 headerSize = 16;
            UInt32 fileSize = (UInt32)(data.Length + 27 + headerSize);
            Int64 timeStamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            byte[] encoded = new byte[fileSize];
            encoded[0] = (byte)(fileSize);
            encoded[1] = (byte)(fileSize >> 8);
            encoded[2] = (byte)(fileSize >> 16);
            encoded[3] = (byte)(fileSize >> 24);
            encoded[4] = 3;
            encoded[5] = 0xFF;
            for (int i = 0; i < 8; i++)
            {
                encoded[6 + i] = (byte)(timeStamp >> (8 * i));
            }
            encoded[14] = (byte)type;
            encoded[15] = (byte)headerSize;
            encoded[16] = (byte)(headerSize >> 8);
            for (int i = 17; i < 23; i++)
            {
                encoded[i] = 0xFF;
            }
            UInt16 crc = 0;
            for (int i = 0; i < 23; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, encoded[i]);
            }
            encoded[23] = (byte)(crc);
            encoded[24] = (byte)(crc >> 8);

            using (MD5 md5 = MD5.Create())
            {
                byte[] md5Hash = md5.ComputeHash(data);
                Array.Copy(md5Hash, 0, encoded, 25, 16);
            }

            System.Array.Copy(data, 0, encoded, 25 + headerSize, data.Length);
            crc = 0;
            // The trailing CRC covers the MD5 block and the payload, everything between the header
            // and the CRC itself.
            for (int i = 25; i < encoded.Length - 2; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, encoded[i]);
            }
            encoded[fileSize - 2] = (byte)(crc);
            encoded[fileSize - 1] = (byte)(crc >> 8);
            return encoded;
        }


        /// <summary>
        /// Gives the same value as the trailing CRC of a format-2 file for this payload.
        /// </summary>
        private static UInt16 GetCRCV2(byte[] data)
        {
            UInt16 crc = 0;
            for (int i = 0; i < data.Length; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, data[i]);
            }

            return crc;
        }

        /// <summary>
        /// Runs the CRC over the MD5 and then the payload, the same bytes that EncodeV3's trailing
        /// CRC covers.
        /// </summary>
        private static UInt16 GetCRCV3(byte[] data)
        {
            byte[] md5Hash = null;
            using (MD5 md5 = MD5.Create())
            {
                md5Hash = md5.ComputeHash(data);
            }
            UInt16 crc = 0;
            for (int i = 0; i < md5Hash.Length; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, md5Hash[i]);
            }
            for (int i = 0; i < data.Length; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, data[i]);
            }
            return crc;
        }

        private static byte[] GetMD5(byte[] data)
        {
            byte[] md5Hash = null;
            using (MD5 md5 = MD5.Create())
            {
                md5Hash = md5.ComputeHash(data);
            }
            return md5Hash;
        }

        public static GALLATROFile Decode(byte[] data)
        {
            // 27 is the fixed header plus the trailing CRC, the smallest possible file.
            if (data.Length < 27)
            {
                throw new ArgumentException("data does not have enough data");
            }

            // A CRC run over the header and its stored CRC bytes yields zero when they match.
            UInt16 crc = 0;
            for (int i = 0; i < 25; i++)
            {
                crc = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(crc, data[i]);
            }

            // Second attempt with byte 5 forced back to 0xFF, the value it had when the header CRC
            // was written, so a header whose flags byte was changed afterwards still passes; the
            // caller's array is restored right after.
            byte test = data[5];
            data[5] = 0xFF;
            UInt16 newCRC = 0;
            for (int i = 0; i < 25; i++)
            {
                newCRC = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(newCRC, data[i]);
            }
            data[5] = test;


            // Fails only if both attempts are non-zero.
            if (crc != 0 && newCRC != 0)
            {
                throw new ArgumentException("Checksum failure");
            }

            byte version = data[4];
            switch (version)
            {
                case 2:
                    return DecodeV2(data);
                case 3:
                    return DecodeV3(data);
            }

            // Versions other than 2 and 3 yield null.
            return null;
        }

        /// <summary>
        /// Returns null for unsupported versions; the instance overloads below do the same, using
        /// the Version property.
        /// </summary>
        public static byte[] Encode(byte[] data, TypeEnum type, byte version)
        {
            switch (version)
            {
                case 2:
                    return EncodeV2(data, type);
                case 3:
                    return EncodeV3(data, type);
            }

            return null;
        }

        public byte[] Encode()
        {
            switch (Version)
            {
                case 2:
                    return EncodeV2(_Data, Type);
                case 3:
                    return EncodeV3(_Data, Type);
            }

            return null;
        }

        /// <summary>
        /// Setting Version first also refreshes MD5Checksum when moving to 3 or above.
        /// </summary>
        public byte[] Encode(byte version)
        {
            Version = version;
            return Encode();
        }

        /// <summary>
        /// Chooses by the Version property and returns 0xFFFF when it is neither 2 nor 3.
        /// </summary>
        public ushort GetDataCRC(byte version)
        {
            switch (Version)
            {
                case 2:
                    return GetCRCV2(_Data);
                case 3:
                    return GetCRCV3(_Data);
            }

            return 0xFFFF;
        }


    }
}
