/*
 * Reads a binary configuration image: a four-byte little-endian total size, then a run of modules
 * that ModulePacket.FindNextModuleData slices out one at a time. Parse remembers the format
 * version from a type-0 module and passes the first type-6 module to ParseDeviceModule.
 * ParseDeviceModule skips the module header and walks its settings records back to back. Every
 * parser takes that version because the header length, the header's version byte and the settings'
 * parentID fields all depend on it, so the version module must come before the device module. The
 * public ParseDeviceModule overload does the same walk and returns every setting plus the decoded
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using modulePacketNamespace;

namespace DeviceComms.Structures
{
    /// <summary>
    /// Result of Parse; ConfigName stays null when no device module is reached or no id-7 string
    /// setting is found.
    /// </summary>
    public class ConfigParseInfo
    {
        public string ConfigName { get; set; }
    }

    class ConfigFileParsing
    {
        /// <summary>
        /// Module header as laid out at the start of a module: type, mode number, little-endian id
        /// and parent, user level, and a version byte that is present only from config version 3.
        /// </summary>
        public struct cfgModuleHeader
        {
            public byte moduleType;
            public byte moduleModeNumber;
            public UInt16 id;
            public UInt16 parent;
            public byte userLevel;
            public byte version;
        }

        /// <summary>
        /// One settings record; length counts the whole record including its own prefix, baseLength
        /// is the size of that prefix, and data holds the remaining length - baseLength bytes.
        /// </summary>
        public struct cfgBaseSetting
        {
            public byte id;
            public UInt16 length;
            public byte userLevel;
            public string name;
            public string help;
            public byte type;
            public byte baseLength;
            public byte parentID;
            public byte[] data;
        }

        public static ConfigParseInfo Parse(byte[] configData)
        {
            var parseInfo = new ConfigParseInfo();
            byte configVersion = 0;
            var index = 0;
            // Little-endian 32-bit total size; the module loop stops once index reaches it.
            var configDataSize = configData[index + 0] + (configData[index + 1] << 8) + (configData[index + 2] << 16) + (configData[index + 3] << 24);
            index += 4;
            // parse modules
            while(index < configDataSize)
            {
                // FindNextModuleData advances index through the ref parameter, which is what moves
                // this loop forward.
                var moduleData = ModulePacket.FindNextModuleData(configData, ref index);
                if (moduleData[0] == 0)
                {
                    // Only a version module longer than 15 bytes carries the version at byte 7;
                    // shorter ones count as version 0.
                    if (moduleData.Length > 0xF)
                    {
                        configVersion = moduleData[7];
                    }
                    else
                    {
                        configVersion = 0;
                    }
                }
                else if (moduleData[0] == 6)
                {
                    ParseModuleHeader(moduleData, configVersion);
                    ParseDeviceModule(configVersion, moduleData, parseInfo);
                    // Only the first device module is read.
                    break;
                }
            }
            return parseInfo;
        }

        private static void ParseDeviceModule(byte configVersion, byte[] data, ConfigParseInfo parseInfo)
        {
            ParseModuleHeader(data, configVersion);

            var index = 0;
            index += GetHeaderLength(configVersion);
            while (index < data.Length)
            {
                var setting = ParseBaseSetting(configVersion, data, index);
                // Setting id 7 holds the configuration name; ParseStringSettingValue re-reads the
                // same record and returns null unless it is a string setting.
                if (setting.id == 7)
                {
                    string name = ParseStringSettingValue(configVersion, data, index);
                    parseInfo.ConfigName = name;
                }
                // length covers the whole record, so this lands on the next setting's id byte.
                index += setting.length;
            }
        }

        public static cfgBaseSetting[] ParseDeviceModule(byte configVersion, byte[] data, ref cfgModuleHeader header)
        {
            var settingsList = new List<cfgBaseSetting>();
            header = ParseModuleHeader(data, configVersion);
            var index = 0;
            index += GetHeaderLength(configVersion);
            while (index < data.Length)
            {
                var setting = ParseBaseSetting(configVersion, data, index);
                settingsList.Add(setting);
                index += setting.length;
            }
            return settingsList.ToArray();
        }

        private static cfgModuleHeader ParseModuleHeader(byte[] data, byte configVersion)
        {
            var header = new cfgModuleHeader();
            header.moduleType = data[0];
            header.moduleModeNumber = data[1];
            header.id = (UInt16)(data[2] + (data[3] << 8));
            header.parent = (UInt16)(data[4] + (data[5] << 8));
            header.userLevel = data[6];

            // Byte 7 is the module's own version only from config version 3; earlier headers end
            // before it, matching GetHeaderLength.
            if (configVersion >= 3)
            {
                header.version = data[7];
            }
            else
            {
                header.version = 0;
            }

            return header;
        }

        private static cfgBaseSetting ParseBaseSetting(byte configVersion, byte[] data, int offset)
        {
            var setting = new cfgBaseSetting();
            var localOffset = 0;
            setting.id = data[offset + localOffset++];
            setting.length = (UInt16)(data[offset + localOffset] + (data[offset + localOffset + 1] << 8));
            localOffset += 2;
            setting.userLevel = data[offset + localOffset++];
            // Name and help are null-terminated; the + 1 steps over the terminator that
            // GetNullTerminatingString consumes but leaves out of its result.
            setting.name = GetNullTerminatingString(data, offset + localOffset);
            localOffset += setting.name.Length + 1;
            setting.help = GetNullTerminatingString(data, offset + localOffset);
            localOffset += setting.help.Length + 1;
            // From version 2 on, a parentID byte follows, then a count byte and that many bytes,
            // which are skipped.
            if (configVersion >= 2)
            {
                setting.parentID = data[offset + localOffset++];
                var tempHelpLength = data[offset + localOffset++];
                localOffset += tempHelpLength;
            }
            else
            {
                setting.parentID = 0xFF;
            }
            setting.type = data[offset + localOffset++];

            // Example, version 1, name "Ab", empty help: 1 id + 2 length + 1 user level + 3 name +
            // 1 help + 1 type gives baseLength 9, so a record with length 20 carries 11 data
            // bytes.
            setting.baseLength = (byte)localOffset;
            int dataLength = setting.length - localOffset;
            setting.data = new byte[dataLength];
            Array.Copy(data, offset + localOffset, setting.data, 0, dataLength);
            return setting;
        }

        private static String ParseStringSettingValue(byte configVersion, byte[] data, int offset)
        {
            var setting = ParseBaseSetting(configVersion, data, offset);
            if (setting.type != 11)
            {
                return null;
            }
            // The string value starts right after the record prefix.
            var index = setting.baseLength;
            return GetNullTerminatingString(data, offset + index);
        }

        /// <summary>
        /// Maps each byte straight to a char and stops after a zero byte or after 60000 bytes.
        /// </summary>
        public static string GetNullTerminatingString(byte[] data, int offset)
        {
            var index = 0;
            var tempString = new List<char>();
            while (index < 60000)
            {
                var tempChar = (char)data[offset + index];
                if (tempChar != 0)
                {
                    tempString.Add(tempChar);
                }

                index++;
                if (tempChar == 0)
                {
                    break;
                }
            }
            return new String(tempString.ToArray());
        }

        /// <summary>
        /// Header size by config version: 8 from version 3, which adds the version byte, 7 for
        /// versions 1 and 2, and 6 for version 0.
        /// </summary>
        private static UInt16 GetHeaderLength(byte version)
        {
            if (version >= 3)
            {
                return 8;
            }
            else if (version > 0)
            {
                return 7;
            }
            return 6;
        }
    }
}
