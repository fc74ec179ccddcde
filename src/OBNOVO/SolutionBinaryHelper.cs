/*
 * Reads and writes solution files, which start with a zero-terminated name followed by entries,
 * each made of one type byte, a four-byte little-endian payload length and the payload. ReadV1
 * maps each entry's type byte to a typed downloadable file and pulls the firmware out separately,
 * and BuildV1 writes the same layout. BuildV2 puts a header entry of type 255 holding the single
 * version byte 2 right after the name, then wraps every encoded GALLATROFile in an entry of type
 * 255. GetVersion inspects that first entry to choose between the two readers, and ReadV2 drops it
 * when unpacking. Every reader goes through ReadPayloadLength, so a truncated or oversized entry
 * throws InvalidDataException instead of reading past the buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DeviceComms.Device;
using DeviceComms.Structures;
using OBNOVO.DeviceComms.Structures;

namespace OBNOVO
{
    class SolutionBinaryHelper
    {
        /// <summary>
        /// Decodes a little-endian 32-bit length at offset, e.g. bytes 10 00 00 00 give 16, and
        /// checks that the four length bytes and the whole payload after them fit in the file.
        /// </summary>
        private static int ReadPayloadLength(byte[] file, int offset)
        {
            if (offset < 0 || offset > file.Length - 4)
                throw new InvalidDataException("Unexpected end of solution file.");
            int length = file[offset + 0] << 0 | file[offset + 1] << 8 | file[offset + 2] << 16 | file[offset + 3] << 24;
            // A set top bit makes the value negative, so lengths of 2^31 or more are rejected here
            // together with payloads that run past the end of the file.
            if (length < 0 || length > file.Length - offset - 4)
                throw new InvalidDataException("Invalid entry length in solution file.");
            return length;
        }

        /// <summary>
        /// Returns true or throws; it never returns false. Only the last FirmwareEhex entry ends up
        /// in firmware, which is not added to files, and firmware stays null when there is no such
        /// entry.
        /// </summary>
        public static bool ReadV1(string path, out string name, out FirmwareFile firmware, out IDownloadableFile[] files)
        {
            List<IDownloadableFile> L_file = new List<IDownloadableFile>();
            firmware = null;
            byte[] file = File.ReadAllBytes(path);
            int index = 0;
            for (index = 0; index < file.Length; index++)
                if (file[index] == 0)
                    break;
            // With no zero byte, index reaches file.Length and the whole file is taken as the
            // name.
            name = Encoding.Default.GetString(file, 0, index);
            int payloadLength;
            // An unknown type byte leaves payloadLength at 0, so the loop skips 5 bytes and carries
            // on without reading a length.
            for (var i = name.Length + 1; i < file.Length; i += (5 + payloadLength))
            {
                payloadLength = 0;
                switch ((GALLATROFile.TypeEnum)file[i])
                {
                    case GALLATROFile.TypeEnum.FirmwareEbin:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] data = new byte[payloadLength];
                        Array.Copy(file, i + 5, data, 0, payloadLength);
                        L_file.Add(new FirmwareEbinFile(data));
                        break;

                    case GALLATROFile.TypeEnum.T4Firmware:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataT4 = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataT4, 0, payloadLength);
                        L_file.Add(new T4FirmwareFile(dataT4));
                        break;

                    case GALLATROFile.TypeEnum.Audio:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataAudio = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataAudio, 0, payloadLength);
                        L_file.Add(new AudioEbinFile(dataAudio));
                        break;

                    case GALLATROFile.TypeEnum.Configuration:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataConfiguration = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataConfiguration, 0, payloadLength);
                        L_file.Add(new ConfigFile(dataConfiguration));
                        break;

                    case GALLATROFile.TypeEnum.FirmwareEhex:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataF = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataF, 0, payloadLength);
                        // The two bytes stripped below come before the firmware, and the
                        // ApplicationInfo built next reads up to dataFirmware[4], so at least 2 +
                        // 5 = 7 bytes are needed.
                        if (dataF.Length < 7)
                            throw new InvalidDataException("Firmware entry in solution file is too short.");
                        byte[] dataFirmware = new byte[dataF.Length - 2];
                        // Drops the two leading bytes that BuildV1 writes before the firmware data
                        // and counts in the entry length.
                        Array.Copy(dataF, 2, dataFirmware, 0, dataFirmware.Length);
                        firmware = new FirmwareFileV2(dataFirmware);
                        // The product code and version bytes are taken from fixed positions near
                        // the start of the firmware data, and the build time is simply the moment
                        // of loading.
                        firmware.ApplicationInfo = new Firmware(
                            new ProductCode(dataFirmware[4], dataFirmware[3]),
                            new global::DeviceComms.Device.Version(dataFirmware[1], dataFirmware[2]),
                            DateTime.Now);
                        break;

                    case GALLATROFile.TypeEnum.FilesInfo:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataInformation = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataInformation, 0, payloadLength);
                        L_file.Add(new InformationFile(dataInformation));
                        break;

                    case GALLATROFile.TypeEnum.SirenTones:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataSirenTones = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataSirenTones, 0, payloadLength);
                        L_file.Add(new SirenTonesEbinFile(dataSirenTones));
                        break;

                    case GALLATROFile.TypeEnum.Image:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataImage = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataImage, 0, payloadLength);
                        L_file.Add(new ImageFile(dataImage));
                        break;

                    case GALLATROFile.TypeEnum.DeviceConfig:
                        payloadLength = ReadPayloadLength(file, i + 1);
                        byte[] dataDeviceConfig = new byte[payloadLength];
                        Array.Copy(file, i + 5, dataDeviceConfig, 0, payloadLength);
                        L_file.Add(new DeviceConfigFile(dataDeviceConfig));
                        break;

                }
            }
            files = L_file.ToArray();
            return true;
        }

        /// <summary>
        /// Each entry's payload becomes one GALLATROFile, whatever its type byte, except for the
        /// version header entry. Like ReadV1, it returns true or throws.
        /// </summary>
        public static bool ReadV2(string path, out string name, out GALLATROFile[] files)
        {
            List<GALLATROFile> L_file = new List<GALLATROFile>();
            byte[] file = File.ReadAllBytes(path);
            int index = 0;
            for (index = 0; index < file.Length; index++)
                if (file[index] == 0)
                    break;
            name = Encoding.Default.GetString(file, 0, index);

            for (int i = name.Length + 1; i < file.Length;)
            {
                // The type byte is read before the length, so i now points at the four length
                // bytes, which ReadPayloadLength validates before the copy below.
                byte type = file[i++];
                int size;
                size = ReadPayloadLength(file, i);
                i += 4;
                var data = new byte[size];
                Array.Copy(file, i, data, 0, size);
                i += size;
                // Skips the header entry that BuildV2 writes (type 255 with a one-byte payload) so
                // that only real files are returned.
                if (type != 255 || size != 1)
                    L_file.Add(new GALLATROFile(data));
            }
            files = L_file.ToArray();
            return true;
        }
        /// <summary>
        /// Returns 1 unless the first entry after the name is the type-255, one-byte header, in
        /// which case it returns that byte; for BuildV2 output the bytes 255, 1,0,0,0, 2 give 2.
        /// </summary>
        public static byte GetVersion(string path)
        {
            byte[] file = File.ReadAllBytes(path);
            int index = 0;
            for (index = 0; index < file.Length; index++)
                if (file[index] == 0)
                    break;
            index += 1;
            // A file with no zero byte or a short header ends in "Unexpected end of solution file.".
            uint size = (uint)ReadPayloadLength(file, index + 1);
            var part = file[index++];
            index += 4;
            if (part != 255 || size != 1)
                return 1;

            // index now points past the type byte and the four length bytes, at the single payload
            // byte.
            return file[index];
        }

        /// <summary>
        /// Grows the array once per entry, by the type byte, four length bytes and the data, with
        /// two more bytes for FirmwareEhex, and copies each file's Data after its header.
        /// </summary>
        public static byte[] BuildV1(string name, IEnumerable<IDownloadableFile> IDownloadables)
        {
            byte[] nameArray = Encoding.ASCII.GetBytes(name);
            byte[] file = new byte[nameArray.Length + 1];

            int index = 0;
            Array.Copy(nameArray, 0, file, index, nameArray.Length);
            index = nameArray.Length;
            file[index++] = 0;

            foreach (var f in IDownloadables)
            {
                Array.Resize(ref file, file.Length + 4 + 1 + f.Data.Length);
                file[index++] = (byte)f.Type;
                // For FirmwareEhex the stored length is Data.Length + 2 because two product-code
                // bytes go in front of the data; ReadV1 strips them again before building
                // FirmwareFileV2.
                if (f.Type == GALLATROFile.TypeEnum.FirmwareEhex)
                {
                    Array.Resize(ref file, file.Length + 2);
                    file[index++] = (byte)(f.Data.Length + 2);
                    file[index++] = (byte)((f.Data.Length + 2) >> 8);
                    file[index++] = (byte)((f.Data.Length + 2) >> 16);
                    file[index++] = (byte)((f.Data.Length + 2) >> 24);
                    //Write product code
                    FirmwareFile ff = (f as FirmwareFileV2);
                    file[index++] = (byte)ff.ApplicationInfo.ProductCode.Client;
                    file[index++] = (byte)ff.ApplicationInfo.ProductCode.Product;
                }
                else
                {
                    file[index++] = (byte)(f.Data.Length);
                    file[index++] = (byte)((f.Data.Length) >> 8);
                    file[index++] = (byte)((f.Data.Length) >> 16);
                    file[index++] = (byte)((f.Data.Length) >> 24);
                }

                Array.Copy(f.Data, 0, file, index, f.Data.Length);
                // Setting index to the current array length puts the next entry right after this
                // one's data, since the array was sized to end exactly there.
                index = file.Length;
            }
            return file;
        }

        /// <summary>
        /// Writes name, zero, then the version header entry: type 255, length 1 as 01 00 00 00, and
        /// version byte 2, which GetVersion and ReadV2 look for.
        /// </summary>
        public static byte[] BuildV2(string name, IEnumerable<GALLATROFile> MHEFiles)
        {
            List<byte> file = new List<byte>();

            file.AddRange(Encoding.ASCII.GetBytes(name));
            file.Add(0);
            file.Add(255);
            file.Add(1);
            file.Add(0);
            file.Add(0);
            file.Add(0);
            file.Add(2);

            foreach (var f in MHEFiles)
            {
                // Every file gets type byte 255; ReadV2 tells files apart from the header only by
                // the payload size.
                file.Add(255);
                var data = f.Encode();
                file.Add((byte)(data.Length));
                file.Add((byte)((data.Length) >> 8));
                file.Add((byte)((data.Length) >> 16));
                file.Add((byte)((data.Length) >> 24));
                file.AddRange(data);
            }
            return file.ToArray();
        }
    }
}
