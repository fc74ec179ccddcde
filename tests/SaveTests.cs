using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using modulePacketNamespace;
using Xunit;

namespace OBNOVO.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SavedConfigurationReadsBackWithItsModulesSettingsAndConnection()
        {
            var modules = new ModuleCollection();
            Module controller = ShippedDefinitions.New(6, 0, modules);
            Module input = ShippedDefinitions.New(3, 0, modules), output = ShippedDefinitions.New(5, 0, modules);
            foreach (Module m in new[] { controller, input, output }) modules.Add(m);
            controller.AddChild(input);
            controller.AddChild(output);
            controller.Settings.Single(s => s.name == "Configuration Name").value = "Fire Truck";
            output.FriendlyName = "Beacon";

            // As AddConnectionToConsumer makes it, in the collections ResetVariables starts with.
            Configuration.addresses = new AddressU32Collection(MemoryTypes.AddressList);
            Config producer = input.Configs.Single(c => c.name == "Input Active"), consumer = output.Configs.Single(c => c.name == "Output Trigger");
            Assert.True(Configuration.addresses.Add(new AddressU32(producer, consumer, producer.parentModule.loggingModule > 0, false)));

            string path = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N") + ".mcs");
            Globals.password = "5E884898DA28047151D0E56F8DC6292773603D0D6AABBDD62A11EF721D1542D8";
            uint crc;
            try
            {
                // The arguments in the order RunTheExport passes them.
                crc = MemoryOperations.WriteExportBinary(modules, path, false, Globals.OutPutFileVersion, Configuration.addressU32s, Configuration.addresses,
                    Configuration.addressPWMs, Configuration.addressOLIs, Configuration.addressAudios, Configuration.addressColours,
                    Globals.getAppDataDirectory(), DateTime.Now.ToString(), null, new RawNoteDictionary(), false);
            }
            finally { Globals.password = null; }

            // LoadConfigFile → LoadSettingsFile: the CRC shown, then the packet walk up to the length header less 2.
            byte[] result = ReadInSettingsFromDevice.getByteArrayFromFile(path, false);
            Assert.Equal(0, MemoryOperations.CheckCRC(result));
            Assert.Equal(crc, BitConverter.ToUInt16(MemoryOperations.CalcCRC(result.Take(result.Length - 2).ToArray()), 0));
            Assert.Equal(crc, ModulePacket.CalcCRC(result));
            var packets = new List<byte[]>();
            for (int i = 4, len; i < BitConverter.ToInt32(result, 0) - 2; i += len)
            {
                len = BitConverter.ToInt32(new byte[] { result[i + 1], result[i + 2], result[i + 3], 0 }, 0);
                packets.Add(result.Skip(i).Take(len).ToArray());
            }

            // ProcessAddModuleFromBin2: the sysmem block gives the version and settings start, then each module loads.
            var reader = new ReadInSettingsFromDevice();
            List<byte[]> bins = ModulePacket.GetModules(packets);
            byte[] sysmem = bins.Find(m => m[0] == (byte)ModuleTypeEnum.mod_sysmem);
            int version = reader.GetFileVersionFromSysmem(sysmem, out int start, out int hardwareCode);
            Assert.Equal((0, Globals.OutPutFileVersion), (hardwareCode, version));
            Assert.Equal("5E884898DA28047151D0E56F8DC6292773603D0D6AABBDD62A11EF721D1542D8", reader.getPassword(sysmem));
            Assert.Equal((byte)ModuleTypeEnum.end, bins.Last()[0]);
            var loaded = bins.Where(b => b[0] != 0).Select(b => reader.LoadSettingsIntoObject(b, start, version)).Where(m => m != null).ToList();

            Assert.Equal(new[] { "Front Panel", "Input", "Beacon" }, loaded.Select(m => m.FriendlyName));
            Assert.Equal(new[] { 65535, controller.ID, controller.ID }, loaded.Select(m => m.parent));
            Assert.Equal("Fire Truck", loaded[0].Settings.Single(s => s.name == "Configuration Name").value);
            Assert.Equal(0, reader.UnrecognizedSettingsBlocks);

            // GetAddressesFromModules pairs the producer and consumer buckets by equal addresses.
            ConfigForAddressing prod = Assert.Single(reader.AddressCollection.configList);
            ConfigForAddressing cons = Assert.Single(reader.AddressListCollection.configList);
            Assert.Equal((input.ID, producer.ID, output.ID, consumer.ID), (prod.ModuleID, prod.ConfigID, cons.ModuleID, cons.ConfigID));
            address consAddress = Converters.FromHexString(cons.config.value).Value;
            Assert.True(consAddress.IsAddressValid(DataTypeEnum.consumerList));
            Assert.True(consAddress == Converters.FromHexString(prod.config.value).Value);

            // A file whose bytes changed is refused by its CRC.
            result[result.Length / 2] ^= 0x55;
            Assert.NotEqual(0, MemoryOperations.CheckCRC(result));
        }
    }
}
