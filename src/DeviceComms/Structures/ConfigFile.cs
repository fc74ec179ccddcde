/*
 * Holds the raw bytes of a device configuration, keeps them in sync with a file on disk, and
 * exposes values derived from them for data binding. Assigning new bytes, whether from the byte
 * constructor or from Open, re-runs parsing, which reads the stored checksum, checks the CRC and
 * extracts the config name. Every changed property raises PropertyChanged. Open and Save move the
 * bytes to and from FilePath and clear UnSaved.
 */
using DeviceComms;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.Remoting.Contexts;

namespace DeviceComms.Structures
{
    public class ConfigFile : INotifyPropertyChanged, IDownloadableFile
    {
        public string FilePath
        {
            get => _FilePath;
            internal set
            {
                if (_FilePath != value)
                {
                    _FilePath = value;
                    OnPropertyChanged(nameof( FilePath));
                }
            }
        }

        /// <summary>
        /// Drops both the directory and the extension, so "configs/Pump.wcf" gives "Pump".
        /// </summary>
        public String FileName => Path.GetFileNameWithoutExtension(FilePath);
        public bool UnSaved
        {
            get => _UnSaved;
            set
            {
                if (_UnSaved != value)
                {
                    _UnSaved = value;
                    OnPropertyChanged(nameof( UnSaved));
                    // Also notifies "FileNameSaved", a name no member here declares, so listeners
                    // bound to it refresh when the saved state flips.
                    OnPropertyChanged("FileNameSaved");
                }
            }
        }

        /// <summary>
        /// Null until parsing of at least six bytes has run. It has no setter, so
        /// ParseConfigForInfo raises its change notification itself.
        /// </summary>
        public string ConfigName => _ConfigParseInfo?.ConfigName;

        public ushort ConfigChecksum
        {
            get => _ConfigChecksum;
            set
            {
                if (_ConfigChecksum != value)
                {
                    _ConfigChecksum = value;
                    OnPropertyChanged(nameof( ConfigChecksum));
                }
            }
        }

        public bool IsChecksumValid
        {
            get => _IsChecksumValid;
            set
            {
                if (_IsChecksumValid != value)
                {
                    _IsChecksumValid = value;
                    OnPropertyChanged(nameof( IsChecksumValid));
                }
            }
        }

        public byte[] ConfigData
        {
            get => _ConfigData;
            internal set
            {
                // Compares by array reference, so changing bytes inside the current array does not
                // reparse. Passing null while the field is still null is skipped entirely.
                if (_ConfigData != value)
                {
                    _ConfigData = value;
                    // Parsing runs before the ConfigData notification, so listeners reacting to it
                    // already see the new checksum, validity and name.
                    ParseConfigForInfo();
                    OnPropertyChanged(nameof( ConfigData));
                }
            }
        }



        public byte[] Data => ConfigData;

        public GALLATROFile.TypeEnum Type => GALLATROFile.TypeEnum.Configuration;

        public event PropertyChangedEventHandler PropertyChanged;

        private string _FilePath;
        private bool _UnSaved;
        private byte[] _ConfigData;
        private ushort _ConfigChecksum;
        private bool _IsChecksumValid;
        private ConfigParseInfo _ConfigParseInfo;


        public ConfigFile(byte[] data)
        {
            ConfigData = data;
        }

        public ConfigFile(string path)
        {
            Open(path);
        }

        private void OnPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        private void ParseConfigForInfo()
        {
            // Data shorter than six bytes resets the checksum, the parse info and the validity
            // flag instead of reading past the array.
            if (ConfigData.Length < 6)
            {
                ConfigChecksum = 0;
                _ConfigParseInfo = null;
                IsChecksumValid = false;
                OnPropertyChanged(nameof(ConfigName));
                return;
            }

            // The last two bytes are little-endian: ending bytes 0x34, 0x12 give 0x34 + 0x1200 =
            // 0x1234.
            ushort checksum = (ushort)(ConfigData[ConfigData.Length - 2] + (ConfigData[ConfigData.Length - 1] << 8));
            ConfigChecksum = checksum;

            ushort calcChecksum = 0;
            for (int i = 0; i < ConfigData.Length; i++)
            {
                // The update runs over every byte, including the two stored checksum bytes.
                calcChecksum = SerialPortTools.GALLATROSerialPort.crc_ccitt_update(calcChecksum, ConfigData[i]);
            }
            // The data counts as valid only when the running CRC finishes at zero.
            IsChecksumValid = calcChecksum == 0;

            _ConfigParseInfo = ConfigFileParsing.Parse(ConfigData);
            OnPropertyChanged(nameof(ConfigName));
        }


        public void Create()
        {
            // Leaves ConfigData untouched and only sets a default name and the unsaved flag.
            FilePath = "New File.wcf";
            UnSaved = true;
        }

        public void Open(string filePath)
        {
            // The path is assigned before the existence check, so a missing file still leaves
            // FilePath, and its notification, set to that path when the exception is thrown.
            FilePath = filePath;

            if (!File.Exists(FilePath))
            {
                throw new FileNotFoundException("File not found", FilePath);
            }

            ConfigData = File.ReadAllBytes(FilePath);
            UnSaved = false;
        }

        public void Save(string filePath)
        {
            FilePath = filePath;
            File.WriteAllBytes(FilePath, ConfigData);
            UnSaved = false;
        }

        /// <summary>
        /// Writes to the current FilePath. After Create, that is the relative name "New File.wcf".
        /// </summary>
        public void Save()
        {
            File.WriteAllBytes(FilePath, ConfigData);
            UnSaved = false;
        }

    }
}
