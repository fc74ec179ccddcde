/*
 * Wraps raw byte payloads as downloadable files of different kinds, each reporting a fixed type
 * tag and, when given, the path it came from. Image, siren tone and audio files take their index
 * from the first payload byte. The firmware file can prepend three 16-bit version numbers to its
 * payload.
 */
using DeviceComms.Structures;
using System;

namespace OBNOVO.DeviceComms.Structures
{
    class ImageFile : IDownloadableFile
    {
        byte[] _Data;
        public byte[] Data => _Data;
        /// <summary>
        /// The first payload byte; an empty array throws here.
        /// </summary>
        public byte Index => _Data[0];

        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.Image;

        string _FilePath;
        /// <summary>
        /// Stays null when the data-only constructor is used.
        /// </summary>
        public string FilePath => _FilePath;

        public ImageFile(byte[] data)
        {
            _Data = data;
        }

        public ImageFile(byte[] data, string FilePath)
        {
            _Data = data;
            _FilePath = FilePath;
        }
    }

    class SirenTonesEbinFile : IDownloadableFile
    {
        byte[] _Data;
        public byte[] Data => _Data;
        public byte Index => _Data[0];

        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.SirenTones;

        string _FilePath;
        public string FilePath => _FilePath;

        public SirenTonesEbinFile(byte[] data)
        {
            _Data = data;
        }

        public SirenTonesEbinFile(byte[] data, string FilePath)
        {
            _Data = data;
            _FilePath = FilePath;
        }
    }

    class InformationFile : IDownloadableFile
    {
        byte[] _Data;
        public byte[] Data => _Data;
        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.FilesInfo;

        string _FilePath;
        /// <summary>
        /// The only constructor never sets this, so it stays null.
        /// </summary>
        public string FilePath => _FilePath;

        public InformationFile(byte[] data)
        {
            _Data = data;
        }
    }

    class T4FirmwareFile : IDownloadableFile
    {
        byte[] _Data;
        public byte[] Data => _Data;
        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.T4Firmware;

        string _FilePath;
        public string FilePath => _FilePath;

        public T4FirmwareFile(byte[] data, int[] version, string FilePath)
        {
            // Six header bytes hold three little-endian 16-bit version fields, so version needs at
            // least three entries and bits above 16 are dropped. For example, {1, 2, 300} gives 01
            // 00 02 00 2C 01 followed by the payload.
            _Data = new byte[data.Length + 2 + 2 + 2];
            _Data[0] = (byte)version[0];
            _Data[1] = (byte)(version[0] >> 8);
            _Data[2] = (byte)version[1];
            _Data[3] = (byte)(version[1] >> 8);
            _Data[4] = (byte)version[2];
            _Data[5] = (byte)(version[2] >> 8);
            Array.Copy(data, 0, _Data, 6, data.Length);

            _FilePath = FilePath;
        }

        /// <summary>
        /// Uses the bytes as given, with no version header added and no path.
        /// </summary>
        public T4FirmwareFile(byte[] data)
        {
            _Data = data;
        }
    }

    class AudioEbinFile : IDownloadableFile
    {
        byte[] _Data;
        public byte[] Data => _Data;

        /// <summary>
        /// The first payload byte, as in the other indexed file types.
        /// </summary>
        public byte Index => _Data[0];

        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.Audio;

        string _FilePath;
        public string FilePath => _FilePath;

        public AudioEbinFile(byte[] data)
        {
            _Data = data;
        }

        public AudioEbinFile(byte[] data, string FilePath)
        {
            _Data = data;
            _FilePath = FilePath;
        }
    }
}
