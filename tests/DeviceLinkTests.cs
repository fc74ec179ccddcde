/*
 * Exercises the device link layer without hardware. It covers the serial port's CCITT CRC helper,
 * error reporting from an unopened port, module packet framing that finds, decodes and rejects
 * packets in a byte stream, the GALLATRO file container in two versions, firmware image parsing
 * and the product table. The firmware tests share Image, which writes one fixed temporary file
 * that FirmwareFile then reads. Each call overwrites that file, so these tests depend on running
 * one at a time, as xUnit does within a class.
 */
using System;
using System.IO;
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
            // The CRC starts from zero and takes each ASCII digit in turn. The result for this
            // standard nine-digit string is fixed, so any change to the polynomial, bit order or
            // start value shows up here.
            ushort crc = 0;
            foreach (byte b in System.Text.Encoding.ASCII.GetBytes("123456789"))
                crc = GALLATROSerialPort.crc_ccitt_update(crc, b);
            Assert.Equal(0x2189, crc);

            // A frame's header with its stored CRC (low byte first) checks to zero, as the receiver requires.
            byte[] header = { 7, 13, 0 };
            // First comes the header's own CRC, h, as a sender would compute it.
            ushort h = 0;
            foreach (byte b in header) h = GALLATROSerialPort.crc_ccitt_update(h, b);
            ushort check = 0;
            // Then the CRC runs over the header followed by h's low byte and high byte. Feeding a
            // CRC after its data in this byte order returns the register to zero.
            foreach (byte b in header.Concat(new[] { (byte)h, (byte)(h >> 8) })) check = GALLATROSerialPort.crc_ccitt_update(check, b);
            Assert.Equal(0, check);
        }

        [Fact]
        public void PacketSentOnAClosedPortIsReportedAsAnError()
        {
            // The port is never opened, so the send has nowhere to go, and the test expects the
            // failure to arrive as an ErrorOccurred event rather than as an exception.
            var port = new IMSSerialPort();
            var errors = new System.Collections.Generic.List<int>();
            port.ErrorOccurred += (s, e) => errors.Add(e.ErrorCode);
            port.SendIMSPacket(new byte[] { 1, 2, 3, 4 }, 0, 7);
            // There must be exactly one event, with code 3; a second report or a different code
            // fails the comparison.
            Assert.Equal(new[] { 3 }, errors);
        }

        [Fact]
        public void ModulePacketRoundTripsAndRefusesACorruptedPacket()
        {
            // The payload mixes zeros, 0xFF and ordinary values, and the round trip must return it
            // byte for byte.
            byte[] payload = { 6, 0, 1, 0, 0xFF, 0xFF, 9, 8, 7 };
            byte[] packet = ModulePacket.EncodeModulePacket(payload);
            // Two junk bytes ahead of the packet make FindNextEncodedModuleData search forward
            // from offset 0 instead of matching at the start.
            byte[] stream = new byte[] { 0x55, 0x02 }.Concat(packet).ToArray();

            int offset = 0;
            // The search returns the encoded packet, and GetModuleData decodes it back to the
            // payload.
            Assert.Equal(payload, ModulePacket.GetModuleData(ModulePacket.FindNextEncodedModuleData(stream, offset)));

            // Flipping one bit of byte 7 in the bare packet must make the search return null
            // rather than wrong data or an exception.
            packet[7] ^= 0x40;
            Assert.Null(ModulePacket.FindNextEncodedModuleData(packet, 0));
        }

        [Fact]
        public void ModulePacketsAfterJunkAreWalkedInTurnAndAZeroLengthFrameIsNone()
        {
            byte[] first = ModulePacket.EncodeModulePacket(new byte[] { 0, 1, 2 });
            byte[] second = ModulePacket.EncodeModulePacket(new byte[] { 6, 7 });
            // Twelve junk bytes come first, then both packets back to back.
            byte[] stream = Enumerable.Repeat((byte)0x55, 12).Concat(first).Concat(second).ToArray();

            int offset = 0;
            // FindNextModuleData decodes and also moves offset past the packet it returns, so
            // successive calls walk the stream in order.
            Assert.Equal(new byte[] { 0, 1, 2 }, ModulePacket.FindNextModuleData(stream, ref offset));
            Assert.Equal(new byte[] { 6, 7 }, ModulePacket.FindNextModuleData(stream, ref offset));
            // Once offset is past the second packet nothing is left, so the call gives null.
            Assert.Null(ModulePacket.FindNextModuleData(stream, ref offset));

            // A buffer the test treats as a zero-length frame is reported as no packet (null), not
            // as an empty payload.
            Assert.Null(ModulePacket.FindNextEncodedModuleData(new byte[] { 2, 0, 0, 0, 0, 0x55 }, 0));
        }

        [Fact]
        public void GallatroFileRoundTripsInBothVersionsAndRefusesABadChecksum()
        {
            // The 300 values exceed one byte's range, so the cast wraps: index 256 becomes 0
            // again.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            foreach (byte version in new byte[] { 2, 3 })
            {
                // Encoding with an explicit version and decoding through the byte-array
                // constructor must restore the data, the type and the version.
                byte[] encoded = new GALLATROFile(data, GALLATROFile.TypeEnum.DeviceConfig, version).Encode();
                var decoded = new GALLATROFile(encoded);
                Assert.Equal(data, decoded.UnencodedData);
                Assert.Equal(GALLATROFile.TypeEnum.DeviceConfig, decoded.Type);
                Assert.Equal(version, decoded.Version);
            }

            // This one is encoded with the constructor's default version.
            byte[] bad = new GALLATROFile(data, GALLATROFile.TypeEnum.DeviceConfig).Encode();
            // Inverting every bit of byte 1 must make the static Decode throw ArgumentException.
            bad[1] ^= 0xFF;
            Assert.Throws<ArgumentException>(() => GALLATROFile.Decode(bad));
        }

        // An image in the layout DeviceJobTests.Image writes, for BRANELOR8: the application's
        // information block, a second one naming its secondary bootloader (product at the boot
        // offsets), then the data lines.
        static string Image(params string[] lines)
        {
            // The same ASCII time stamp, newline included, ends both information blocks.
            byte[] time = System.Text.Encoding.ASCII.GetBytes("12:00:00Dec 14 2025\n");
            // The file has a fixed name in the temp folder, so every call overwrites the previous
            // image.
            string path = Path.Combine(Path.GetTempPath(), "BRANELOR8.ehex");
            File.WriteAllBytes(path, eHexConst.AppMagic.Concat(new byte[] { 3, 0, (byte)eHexConst.prod.BRANELOR_8_APP, 0, 0, 1, 2, 0, 0 }).Concat(time)
                .Concat(eHexConst.AppMagic).Concat(new byte[] { 3, 0, 0, 0, (byte)eHexConst.prod.BRANELOR_8_SECBOOT, 1, 0, 0, 0 }).Concat(time)
                .Concat(System.Text.Encoding.ASCII.GetBytes(string.Join("\n", lines) + "\n")).ToArray());
            return path;
        }

        // The secondary bootloader runs from 0x4000 and the application from 0x7000.
        [Fact]
        public void FirmwareWithASecondaryBootloaderKeepsTheApplicationSectorToItsOwnData()
        {
            // Both data lines are parsed, but ApplicationData must keep only the line at the
            // application address and drop the bootloader's.
            var firmware = new FirmwareFile(Image("[E] [0x00004000] 01 02 03 04", "[E] [0x00007000] 05 06 07 08"));
            var sector = Assert.Single(firmware.ApplicationData);
            Assert.Equal(0x7000u, sector.Address);
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, sector.Data);
        }

        [Fact]
        public void FirmwareOfMoreSectorsThanTheHeaderTableHoldsIsRefused()
        {
            // The nine lines lie 0x100 apart, from [0x00007100] to [0x00007900], and each holds
            // two bytes; for example, i = 1 gives "[E] [0x00007200] 01 02".
            string path = Image(Enumerable.Range(0, 9).Select(i => $"[E] [0x{0x7100 + i * 0x100:X8}] 01 02").ToArray());
            // The constructor itself must refuse this image with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new FirmwareFile(path));
        }

        [Fact]
        public void SysinfoFindsProductsAndTheirAlternatives()
        {
            var info = new sysinfo();
            // Looked up by product enum, the entry carries its display name and start address.
            var app = info.get_prod(eHexConst.prod.BRANELOR_LPF10_APP1);
            Assert.Equal("BRANELOR-LPF10-APP_1", app.Name);
            Assert.Equal(0x00008000u, app.Start);
            // The two-argument lookup returns null for a pair the table doesn't hold.
            Assert.Null(info.get_prod(0xFE, 0xFE));

            // IsAlternativeOf accepts another application slot of the same product and rejects the
            // PCB481 variant of the same slot.
            Assert.True(eHexConst.prod.BRANELOR_LPF10_APP3.IsAlternativeOf(eHexConst.prod.BRANELOR_LPF10_APP0));
            Assert.False(eHexConst.prod.BRANELOR_LPF10_PCB481_APP0.IsAlternativeOf(eHexConst.prod.BRANELOR_LPF10_APP0));
        }
    }
}
