using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using modulePacketNamespace;
using Newtonsoft.Json;

namespace OBNOVO
{
    /// <summary>
    /// Writes a configuration in the binary form LoadConfigFile reads back: the file length as an
    /// int32, then ModulePacket frames (the sysmem/version block, one per module, the notes block
    /// and the end marker), then the CRC of everything before it, low byte first.
    /// </summary>
    public static class MemoryOperations
    {
        /// <summary>
        /// Sysmem block: type 0, mode, id, parent, hardware code 0, the file version at 7, the
        /// build time from 8 and the lock password hash from 36 (getPassword).
        /// </summary>
        private const int PasswordOffset = 36;

        /// <summary>
        /// Writes the file and returns its CRC, the number LoadSettingsFile shows for it. With
        /// debug set, a comma-separated hex copy (the .txt form getByteArrayFromFile reads) goes to
        /// appDataDir. canLib and the last flag are not used by this writer.
        /// </summary>
        public static uint WriteExportBinary(ModuleCollection modules, string path, bool debug, int fileVersion,
            AddressU32Collection addressU32s, AddressU32Collection addresses, AddressU32Collection addressPWMs,
            AddressU32Collection addressOLIs, AddressU32Collection addressAudios, AddressU32Collection addressColours,
            string appDataDir, string compileTime, GALLATRO.CANLib.CANLib canLib, RawNoteDictionary notes, bool unused)
        {
            var links = new Dictionary<MemoryTypes, List<FinalAddressAllocationPairs>>
            {
                [MemoryTypes.AddressU32] = addressU32s.GetFinalAddresses().ToList(),
                [MemoryTypes.Address] = addresses.GetFinalAddresses().ToList(),
                [MemoryTypes.AddressPwm32] = addressPWMs.GetFinalAddresses().ToList(),
                [MemoryTypes.AddressOli32] = addressOLIs.GetFinalAddresses().ToList(),
                [MemoryTypes.AddressListAudio] = addressAudios.GetFinalAddresses().ToList(),
                [MemoryTypes.AddressColour] = addressColours.GetFinalAddresses().ToList(),
            };

            byte[] sysmem = new byte[PasswordOffset];
            sysmem[4] = sysmem[5] = 0xFF;
            sysmem[7] = (byte)fileVersion;
            byte[] time = Encoding.ASCII.GetBytes(compileTime ?? "");
            Array.Copy(time, 0, sysmem, 8, Math.Min(time.Length, PasswordOffset - 9));
            if (Globals.password != null)
                sysmem = sysmem.Concat(Encoding.ASCII.GetBytes(Globals.password)).ToArray();

            var body = new List<byte>();
            body.AddRange(ModulePacket.EncodeModulePacket(sysmem));
            foreach (Module module in modules)
                body.AddRange(ModulePacket.EncodeModulePacket(ModuleBlock(module, fileVersion, links)));
            if (notes?.Notes?.Count > 0)
            {
                byte[] json = SevenZip.Compression.LZMA.SevenZipHelper.Compress(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(notes)));
                body.AddRange(ModulePacket.EncodeModulePacket(new byte[] { (byte)UniqueModuleTypeEnum.Notes, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0 }.Concat(json).ToArray()));
            }
            body.AddRange(ModulePacket.EncodeModulePacket(new byte[] { (byte)ModuleTypeEnum.end }));

            byte[] file = BitConverter.GetBytes(4 + body.Count + 2).Concat(body).Concat(new byte[2]).ToArray();
            ushort crc = ModulePacket.CalcCRC(file);
            file[file.Length - 2] = (byte)crc;
            file[file.Length - 1] = (byte)(crc >> 8);
            File.WriteAllBytes(path, file);
            if (debug)
                File.WriteAllText(Path.Combine(appDataDir, Path.GetFileName(path) + ".txt"), string.Join(",", file.Select(b => b.ToString("X2"))));
            return crc;
        }

        /// <summary>The CRC run over the whole array: 0 for a file that ends in its own CRC.</summary>
        public static ushort CheckCRC(byte[] data)
        {
            return ModulePacket.CheckCRC(data);
        }

        /// <summary>The CRC of every byte of data, low byte first.</summary>
        public static byte[] CalcCRC(byte[] data)
        {
            return BitConverter.GetBytes(ModulePacket.CheckCRC(data));
        }

        /// <summary>Dotted text of an IP address; "0.0.0.0" for text that is not one.</summary>
        public static string IPStringToIP(string ip)
        {
            return Converters.IPStringToIP(ip);
        }

        /// <summary>Module header (type, mode, id, parent, user level, version) and its setting blocks.</summary>
        private static byte[] ModuleBlock(Module module, int fileVersion, Dictionary<MemoryTypes, List<FinalAddressAllocationPairs>> links)
        {
            var block = new List<byte> { (byte)module.moduleType, (byte)module.moduleModeNum };
            block.AddRange(BitConverter.GetBytes((ushort)module.ID));
            block.AddRange(BitConverter.GetBytes((ushort)module.parent));
            block.Add((byte)module.userLevel);
            block.Add((byte)module.moduleVersion);
            foreach (Config setting in module.Settings)
                block.AddRange(SettingBlock(setting, fileVersion, SettingValue(setting, out byte code), code));
            foreach (Config config in module.Configs)
                block.AddRange(SettingBlock(config, fileVersion, ConfigValue(module, config, links, out byte code), code));
            return block.ToArray();
        }

        /// <summary>id, length, user level, name, units, [parent id, 0], setting type code, value.</summary>
        private static byte[] SettingBlock(Config config, int fileVersion, byte[] value, byte code)
        {
            var block = new List<byte> { (byte)config.ID, 0, 0, (byte)config.userLevel };
            block.AddRange(Encoding.ASCII.GetBytes((config.name ?? "") + "\0" + (config.units ?? "") + "\0"));
            if (fileVersion >= 2)
                block.AddRange(new byte[] { (byte)config.parent, 0 });
            block.Add(code);
            block.AddRange(value);
            block[1] = (byte)block.Count;
            block[2] = (byte)(block.Count >> 8);
            return block.ToArray();
        }

        /// <summary>Value bytes of a setting in the form ProcessSettingsBlock decodes for the code it gets.</summary>
        private static byte[] SettingValue(Config setting, out byte code)
        {
            string value = setting.valueObject?.ToString() ?? setting.value ?? "";
            string preset = setting.preset ?? "";
            switch (setting.typeEnum)
            {
                case DataTypeEnum.u32: case DataTypeEnum.deciU32: case DataTypeEnum.schU32: case DataTypeEnum.daySecsU32:
                case DataTypeEnum.timeSecsU32: case DataTypeEnum.conPoint: case DataTypeEnum.canlibCode: case DataTypeEnum.hexU32:
                    code = (byte)DataTypeEnum.Int32;
                    return Numbers(4, value, preset, setting);
                case DataTypeEnum.s32: case DataTypeEnum.deciS32:
                    code = (byte)DataTypeEnum.range;
                    return Numbers(4, value, preset, setting);
                case DataTypeEnum.u16: case DataTypeEnum.deciU16: case DataTypeEnum.timeSecsU16: case DataTypeEnum.timeSecsDeciU16:
                case DataTypeEnum.areaID: case DataTypeEnum.branelorScreenID: case DataTypeEnum.consumerAudio: case DataTypeEnum.hexU16:
                    code = (byte)DataTypeEnum.UInt16;
                    return Numbers(2, value, preset, setting);
                case DataTypeEnum.s16: case DataTypeEnum.deciS16:
                    code = (byte)DataTypeEnum.range16;
                    return Numbers(2, value, preset, setting);
                case DataTypeEnum.u8: case DataTypeEnum.deciU8: case DataTypeEnum.enum_t: case DataTypeEnum.bool_t:
                case DataTypeEnum.msUserLevel: case DataTypeEnum.msStyleGroup: case DataTypeEnum.hexU8:
                    code = (byte)DataTypeEnum.Int8;
                    return Numbers(1, value, preset, setting);
                case DataTypeEnum.s8: case DataTypeEnum.deciS8:
                    code = (byte)DataTypeEnum.Int80;
                    return Numbers(1, value, preset, setting);
                case DataTypeEnum.ipAddress:
                    code = (byte)DataTypeEnum.address;
                    return IP(value).Concat(IP(preset)).ToArray();
                case DataTypeEnum.colour: case DataTypeEnum.hsColour:
                    code = (byte)DataTypeEnum.Colour;
                    return BitConverter.GetBytes(ColourType.Parse(value).Colour.ToArgb()).Concat(BitConverter.GetBytes(preset == "" ? 0 : ColourType.Parse(preset).Colour.ToArgb())).ToArray();
                case DataTypeEnum.buttonGroup: case DataTypeEnum.branelorButtonIDs: case DataTypeEnum.globalOPFuncIDs:
                case DataTypeEnum.arrU16: case DataTypeEnum.arrU8:
                    code = (byte)DataTypeEnum.colour16;
                    return List(value, 2);
                case DataTypeEnum.arrU32:
                    code = (byte)DataTypeEnum.latComp;
                    return List(value, 4);
                case DataTypeEnum.arrSchU32L: case DataTypeEnum.arrSchU32E:
                    // Read back as "0x" and 8 hex digits a word, as frmScheduleEdit writes them; as many preset words follow.
                    code = (byte)DataTypeEnum.u32DropDown;
                    byte[] words = List(value, 4);
                    return words.Concat(List(preset, 4).Skip(1).Concat(new byte[4 * words[0]]).Take(4 * words[0])).ToArray();
                default:
                    // Text, and values kept as text such as "module:channel" lists.
                    code = (byte)DataTypeEnum.str8;
                    int length = Math.Max(value.Length, preset.Length);
                    var text = new List<byte>();
                    text.AddRange(Encoding.ASCII.GetBytes(value.PadRight(length + 1, '\0')));
                    text.AddRange(Encoding.ASCII.GetBytes(preset.PadRight(length + 1, '\0')));
                    text.AddRange(BitConverter.GetBytes((short)length));
                    text.Add(0);
                    return text.ToArray();
            }
        }

        /// <summary>
        /// Value bytes of a config. A producer carries the address allocated to it, a consumer the
        /// address of each producer linked to it (unset: all ones), so that GetAddressesFromModules
        /// pairs them again; a CANLib code goes as a data block (its length, then its bytes), other
        /// configs as a one-byte comboBox, both of which load into Configs.
        /// </summary>
        private static byte[] ConfigValue(Module module, Config config, Dictionary<MemoryTypes, List<FinalAddressAllocationPairs>> links, out byte code)
        {
            DataTypeEnum type = config.typeEnum ?? DataTypeEnum.notfound;
            MemoryTypes memory = type.GetConnectionCollectionType();
            if (type == DataTypeEnum.canlibCode)
            {
                code = (byte)DataTypeEnum.data;
                byte[] bytes = config.bValue ?? new byte[0];
                return BitConverter.GetBytes(bytes.Length).Concat(bytes).ToArray();
            }
            if (memory == MemoryTypes.NotAllocated || type == DataTypeEnum.consumerAudio)
            {
                code = (byte)DataTypeEnum.comboBox;
                string value = config.valueObject?.ToString() ?? config.value ?? "";
                return new[] { (byte)value.ToInt(1), (byte)(config.preset ?? "").ToInt(1) };
            }
            List<address> found = links[memory]
                .Where(p => p.ProducerModule == module.ID && p.ProducerConfig == config.ID).Select(p => p.Address)
                .Concat(links[memory].SelectMany(p => p.ConsumerAddresses
                    .Where(c => c.ModuleId == module.ID && c.ConfigId == config.ID)
                    .Select(c => { address a = p.Address; a.Not = (uint)c.Not; return a; })))
                .ToList();
            switch (type)
            {
                case DataTypeEnum.producer:
                    code = (byte)DataTypeEnum.boolean;
                    return BitConverter.GetBytes(found.Count > 0 ? found[0].Value : uint.MaxValue);
                case DataTypeEnum.consumerList:
                    code = (byte)DataTypeEnum.consPoolIn;
                    return new[] { (byte)found.Count }.Concat(found.SelectMany(a => BitConverter.GetBytes(a.Value))).ToArray();
                case DataTypeEnum.consumerListAudio:
                    code = (byte)DataTypeEnum.consumerList16;
                    return new[] { (byte)found.Count }.Concat(found.SelectMany(a => BitConverter.GetBytes((ushort)a.Value))).ToArray();
                case DataTypeEnum.producerU32: code = (byte)DataTypeEnum.producerU32; break;
                case DataTypeEnum.consumerU32: code = (byte)DataTypeEnum.consumer; break;
                case DataTypeEnum.producerPwm32: code = (byte)DataTypeEnum.producerPwm32; break;
                case DataTypeEnum.consumerPwm32: code = (byte)DataTypeEnum.producerIm32u32; break;
                case DataTypeEnum.producerOli32: code = (byte)DataTypeEnum.producerIm32oli32; break;
                case DataTypeEnum.consumerOli32: code = (byte)DataTypeEnum.producerOli32; break;
                case DataTypeEnum.producerAudio: code = (byte)DataTypeEnum.consumerU32In; break;
                case DataTypeEnum.producerColour: code = (byte)DataTypeEnum.citcomRGB; break;
                default: code = (byte)DataTypeEnum.producerColour; break; // consumerColour
            }
            return BitConverter.GetBytes(found.Count > 0 ? (ushort)found[0].Value : ushort.MaxValue);
        }

        /// <summary>Value, preset, minimum and maximum at the given width, then the units and a NUL.</summary>
        private static byte[] Numbers(int width, string value, string preset, Config setting)
        {
            return new[] { value, preset, setting.min ?? "", setting.max ?? "" }
                .SelectMany(n => BitConverter.GetBytes(n.ToInt(width)).Take(width))
                .Concat(Encoding.ASCII.GetBytes((setting.units ?? "") + "\0")).ToArray();
        }

        private static byte[] IP(string value)
        {
            return IPAddress.TryParse(value, out IPAddress ip) ? ip.GetAddressBytes() : new byte[4];
        }

        /// <summary>A count byte, then each comma-separated entry at the given width.</summary>
        private static byte[] List(string value, int width)
        {
            string[] entries = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new[] { (byte)entries.Length }.Concat(entries.SelectMany(e => BitConverter.GetBytes(e.Trim().ToInt(width)).Take(width))).ToArray();
        }
    }
}
