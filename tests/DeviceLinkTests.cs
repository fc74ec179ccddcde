/*
 * Checks the byte-level parts of the device link in memory, without a device. These are the CRC
 * used for frames and configurations, module packet encoding and search, GALLATROFile encoding in
 * versions 2 and 3, and product lookup in sysinfo. Each test compares decoded output with what
 * went in, or checks that damaged input is refused.
 */
using System;
using System.Linq;
using DeviceComms.Structures;
using modulePacketNamespace;
using SerialPortTools;
using Xunit;

namespace OBNOVO.Tests
{
    public class DeviceLinkTests
    {
        [Fact]
        public void LinkCrcMatchesTheCheckValueAndFrameChecksToZero()
        {
            ushort crc = 0;
            foreach (byte b in System.Text.Encoding.ASCII.GetBytes("123456789"))
                crc = GALLATROSerialPort.crc_ccitt_update(crc, b);
            // This is the CRC of the ASCII digits "123456789" with the running value starting at
            // 0.
            Assert.Equal(0x2189, crc);

            // A frame's header with its stored CRC (low byte first) checks to zero, as the receiver requires.
            byte[] header = { 7, 13, 0 };
            ushort h = 0;
            foreach (byte b in header) h = GALLATROSerialPort.crc_ccitt_update(h, b);
            ushort check = 0;
            foreach (byte b in header.Concat(new[] { (byte)h, (byte)(h >> 8) })) check = GALLATROSerialPort.crc_ccitt_update(check, b);
            Assert.Equal(0, check);
        }

        [Fact]
        public void ModulePacketRoundTripsAndRefusesACorruptedPacket()
        {
            byte[] payload = { 6, 0, 1, 0, 0xFF, 0xFF, 9, 8, 7 };
            byte[] packet = ModulePacket.EncodeModulePacket(payload);
            // Two bytes placed before the packet make FindNextEncodedModuleData search past
            // leading data instead of finding the packet at offset 0.
            byte[] stream = new byte[] { 0x55, 0x02 }.Concat(packet).ToArray();

            int offset = 0;
            Assert.Equal(payload, ModulePacket.GetModuleData(ModulePacket.FindNextEncodedModuleData(stream, offset)));

            // Flips one bit inside the encoded packet. Searching the damaged packet must then give
            // null.
            packet[7] ^= 0x40;
            Assert.Null(ModulePacket.FindNextEncodedModuleData(packet, 0));
        }

        [Fact]
        public void GallatroFileRoundTripsInBothVersionsAndRefusesABadChecksum()
        {
            // 300 bytes, with values 0 to 255 followed by 0 to 43, so every byte value occurs.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            foreach (byte version in new byte[] { 2, 3 })
            {
                byte[] encoded = new GALLATROFile(data, GALLATROFile.TypeEnum.DeviceConfig, version).Encode();
                var decoded = new GALLATROFile(encoded);
                Assert.Equal(data, decoded.UnencodedData);
                Assert.Equal(GALLATROFile.TypeEnum.DeviceConfig, decoded.Type);
                // The version byte must survive the round trip as well as the data and type.
                Assert.Equal(version, decoded.Version);
            }

            // This uses the default version. Inverting every bit of byte 1 must make Decode throw
            // ArgumentException.
            byte[] bad = new GALLATROFile(data, GALLATROFile.TypeEnum.DeviceConfig).Encode();
            bad[1] ^= 0xFF;
            Assert.Throws<ArgumentException>(() => GALLATROFile.Decode(bad));
        }

        [Fact]
        public void SysinfoFindsProductsAndTheirAlternatives()
        {
            var info = new sysinfo();
            var app = info.get_prod(eHexConst.prod.BRANELOR_LPF10_APP1);
            Assert.Equal("BRANELOR-LPF10-APP_1", app.Name);
            Assert.Equal(0x00008000u, app.Start);
            // A product code that sysinfo does not know gives null rather than throwing.
            Assert.Null(info.get_prod(0xFE, 0xFE));

            Assert.True(eHexConst.prod.BRANELOR_LPF10_APP3.IsAlternativeOf(eHexConst.prod.BRANELOR_LPF10_APP0));
            // A PCB481 variant does not count as an alternative of the plain APP0 product.
            Assert.False(eHexConst.prod.BRANELOR_LPF10_PCB481_APP0.IsAlternativeOf(eHexConst.prod.BRANELOR_LPF10_APP0));
        }
    }
}
