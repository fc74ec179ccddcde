/*
 * Holds a device configuration payload as a downloadable file. Helpers read a header at a given
 * offset: a version byte of 1 or 2, then a little-endian 16-bit module ID, three bytes in all.
 */
using DeviceComms.Structures;
using System;

namespace OBNOVO.DeviceComms.Structures
{
    class DeviceConfigFile : IDownloadableFile
    {
        byte[] _Data;
        public byte[] Data => _Data;

        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.DeviceConfig;

        string _FilePath;
        public string FilePath => _FilePath;

        /// <summary>
        /// Reads the header at offset 0; Value throws InvalidOperationException when the first byte
        /// is neither 1 nor 2.
        /// </summary>
        public ushort ModuleID => GetModuleID(_Data, 0).Value;

        public DeviceConfigFile(byte[] data)
        {
            _Data = data;
        }

        public DeviceConfigFile(byte[] data, string filePath)
        {
            _Data = data;
            _FilePath = filePath;
        }

        public static ushort? GetModuleID(byte[] data, uint offset)
        {
            if(data[offset] == 1)
            {

                // Low byte first: bytes 0x34 then 0x12 after the version give 0x1234.
                return (ushort)(data[offset + 1] + (data[offset + 2] << 8));

            }
            else if (data[offset] == 2)
            {
                return (ushort)(data[offset + 1] + (data[offset + 2] << 8));
            }

            return null;
        }
        /// <summary>
        /// Header size for the version byte at offset; null for any other version.
        /// </summary>
        public static ushort? GetInfoLength(byte[] data, uint offset)
        {
            if (data[offset] == 1)
            {                
                return 3;
            }
            else if (data[offset] == 2)
            {
                return 3;
            }            

            return null;
        }
    }
}
