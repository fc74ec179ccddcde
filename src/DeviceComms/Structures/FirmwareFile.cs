/*
 * Reads a text firmware file whose lines tagged [E] carry an address and hex bytes. It gathers
 * contiguous bytes into ProgramSector lists for the secondary boot and application regions, then
 * turns the application sectors into one downloadable image. Region bounds and host codes come
 * from the shared Sysinfo lookup, so Sysinfo must exist before parsing, and ParseEhex must fill
 * ApplicationInfo and ApplicationData before CreateProgramData runs. The base image is a six-byte
 * header, an eight-entry address/length table and the sector bytes. FirmwareFileV2 adds a leading
 * format byte and a CRC after the table, and its Parse rebuilds sectors from such an image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceComms;
using GALLATRO.Extensions;
using SerialPortTools;
using eHex = SharedEhex.ehex;

namespace DeviceComms.Structures
{
  public class FirmwareFile : IDownloadableFile
  {
    /// <summary>
    /// Supplies product address ranges and host codes. Only the path constructor creates it, and
    /// both ParseEhex and CreateProgramData read from it.
    /// </summary>
    protected sysinfo Sysinfo;

    public String FilePath { get; internal set; }
    public String FileName
    {
      get
      {
        if (!String.IsNullOrEmpty(FilePath))
        {
          return Path.GetFileNameWithoutExtension(FilePath);
        }
        return "";
      }
    }

    byte[] _Data;

    public Device.Firmware? SecondaryBootInfo { get; internal set; }
    public Device.Firmware ApplicationInfo { get; set; }

    public List<ProgramSector> SecondaryBootData { get; internal set; }
    public List<ProgramSector> ApplicationData { get; internal set; }

    public byte[] ApplicationProgramData
    {
      get
      {
        return Data;
      }
    }

    public byte[] Data
    {
      get
      {
        return _Data;
      }
    }

    public GALLATROFile.TypeEnum Type
    {
      get
      {
        return GALLATROFile.TypeEnum.FirmwareEhex;
      }
    }

    public FirmwareFile(string path)
    {
      // A null or empty path leaves every member unset. Because CreateProgramData is virtual, a
      // FirmwareFileV2 built from a path gets the V2 image layout here.
      if (!String.IsNullOrEmpty(path))
      {
        Sysinfo = new sysinfo();
        this.Open(path);
        _Data = CreateProgramData();
      }
    }

    public FirmwareFile(byte[] data)
    {
      // Takes the bytes as the finished image without parsing any header or sectors.
      _Data = data;
    }

    #region Parsing
    void ParseEhex(String path)
    {
      eHex.SourceInfo sourceInfo = eHex.load_si(path);
      if (sourceInfo == null)
      {
        throw new FileLoadException("Failed to read firmware file header", path);
      }

      DateTime firmwareDateTime;
      // The Date and Time strings are joined with a space and parsed by Convert.ToDateTime using
      // the current culture's rules.
      firmwareDateTime = Convert.ToDateTime(sourceInfo.App.Date + " " + sourceInfo.App.Time);
      ApplicationInfo = new Device.Firmware(new Device.ProductCode(sourceInfo.App.Product, sourceInfo.App.Client), new Device.Version(sourceInfo.App.Major, sourceInfo.App.Minor), firmwareDateTime);


      // When the secondary boot product is not set, SecondaryBootInfo becomes null and its range
      // below falls back to 0xFFFFFFFF.
      bool validSecBootInfo = sourceInfo.SecBoot.ProductSet;
      if (validSecBootInfo)
      {
        firmwareDateTime = Convert.ToDateTime(sourceInfo.SecBoot.Date + " " + sourceInfo.SecBoot.Time);
        SecondaryBootInfo = new Device.Firmware(new Device.ProductCode(sourceInfo.SecBoot.Product, sourceInfo.SecBoot.Client), new Device.Version(sourceInfo.SecBoot.Major, sourceInfo.SecBoot.Minor), firmwareDateTime);
      }
      else
      {
        SecondaryBootInfo = null;
      }

      // With no secondary boot, both bounds are 0xFFFFFFFF, so the secondary-boot branch below
      // cannot match any address under AppStart.
      UInt32 SecBootStart = (uint?)(validSecBootInfo ? (int?)Sysinfo.get_prod((eHexConst.prod)(ushort)SecondaryBootInfo?.ProductCode.Value).Start : null) ?? 0xFFFFFFFF;
      UInt32 SecBootEnd = (uint?)(validSecBootInfo ? (int?)Sysinfo.get_prod((eHexConst.prod)(ushort)SecondaryBootInfo?.ProductCode.Value).End : null) ?? 0xFFFFFFFF;
      UInt32 AppStart = Sysinfo.get_prod((eHexConst.prod)(ushort)ApplicationInfo.ProductCode.Value).Start;
      UInt32 AppEnd = Sysinfo.get_prod((eHexConst.prod)(ushort)ApplicationInfo.ProductCode.Value).End;

      UInt32 dataStartAddress = UInt32.MaxValue;
      List<byte> _data = null;
      // Only lines tagged [E] carry data. Each one yields an address and its bytes, which are
      // appended to the sector being built.
      foreach (var lineItem in new List<string>(File.ReadLines(path)))
      {
        if (lineItem.StartsWith("[E]"))
        {
          UInt32 address = (UInt32)GetAddress(lineItem);
          var lineFirmwareData = GetData(lineItem);
          // The upper bound excludes AppStart, so a line that starts exactly at AppStart is handled
          // only by the application branch below.
          if (address >= SecBootStart && address < AppStart)
          {
            // A line exactly at SecBootStart begins the secondary-boot sector list and a fresh
            // buffer.
            if (address == SecBootStart)
            {
              SecondaryBootData = new List<ProgramSector>();
              dataStartAddress = address;
              _data = new List<byte>();
            }
            else if (address > dataStartAddress + _data.Count)
            {
              // A gap closes the current sector. If the buffer began at 0x1000 and holds 16 bytes,
              // a line at 0x1020 is past 0x1010, so the 0x1000 sector is saved and a new one
              // starts at 0x1020. A line at exactly 0x1010 just extends the buffer.
              SecondaryBootData.Add(new ProgramSector() { Address = dataStartAddress, Data = _data.ToArray() });
              dataStartAddress = address;
              _data = new List<byte>();
            }
            _data.AddRange(lineFirmwareData);
            //if we passed the end of the sector save it to the list and stop processing this step.
            if ((address + lineFirmwareData.Length) > SecBootEnd)
            {
              SecondaryBootData.Add(new ProgramSector() { Address = dataStartAddress, Data = _data.ToArray() });
            }
          }
          if (address >= AppStart)
          {
            // The first application line arrives while dataStartAddress is still MaxValue or
            // inside the secondary-boot range, so collection restarts with a new list and buffer.
            // After that, dataStartAddress stays at or above AppStart, so this reset happens once.
            if (dataStartAddress < AppStart || dataStartAddress == UInt32.MaxValue)
            {
              ApplicationData = new List<ProgramSector>();
              dataStartAddress = address;
              _data = new List<byte>();
            }
            else if (address > dataStartAddress + _data.Count)
            {
              ApplicationData.Add(new ProgramSector() { Address = dataStartAddress, Data = _data.ToArray() });
              dataStartAddress = address;
              _data = new List<byte>();
            }
            _data.AddRange(lineFirmwareData);
          }
        }
      }
      if (_data.Count > 0)
      {
        // No later gap closes the last application sector inside the loop, so it is saved here.
        ApplicationData.Add(new ProgramSector() { Address = dataStartAddress, Data = _data.ToArray() });
      }
    }

    protected static string GetValueString(string line)
    {
      // Returns the text from the first digit up to the next space or tab, so "Major 12 x" gives
      // "12". With no digit at all, IndexOfAny returns -1 and Substring throws
      // ArgumentOutOfRangeException.
      var firstIndexOfAnyNumber = line.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'});
      string result = line.Substring(firstIndexOfAnyNumber);

      int indexOfWhiteSpace = result.IndexOfAny(new char[] { ' ', '\t' });
      if (indexOfWhiteSpace >= 0)
      {
        result = result.Substring(0, indexOfWhiteSpace);
      }

      return result;
    }

    int GetAddress(string line)
    {
      //Need to remove value in line between the [ ]. Format: [E] [##] [note#] [0x00000000]
      string[] dataArray = line.Split(new char[] { '[', ']' });

      // Parses the fourth piece of the split on both bracket characters as hexadecimal.
      // Convert.ToInt32 with base 16 accepts an optional 0x prefix.
      return Convert.ToInt32(dataArray[3], 16);
    }

    byte[] GetData(string line)
    {
      //Need to remove the value between the [ ]. Format: [E] [##] [note#] [0x00000000] [01 02 03 04 05 06 07 08 .. ..]
      string[] dataArray = line.Split(new char[] { '[', ']' });
      // The fifth piece holds the bytes. Trimming removes the outer spaces before the split on
      // single spaces.
      var data = dataArray[4].Trim().Split(new char[] { ' ' });

      //Convert each part of the line to a byte.
      byte[] lineFirmwareData = new byte[data.Length];
      for (int i = 0; i < data.Length; i++)
      {
        // Each token is read as hex, so "A5" becomes 165.
        lineFirmwareData[i] = (byte)Convert.ToInt32(data[i], 16);
      }

      return lineFirmwareData;
    }

    protected virtual byte[] CreateProgramData()
    {
      List<byte> bytes = new List<byte>();

      // The header is Major, Minor, Client and Product, then the host customer and product bytes
      // from Sysinfo: six bytes in all.
      bytes.Add((byte)ApplicationInfo.Version.Major);
      bytes.Add((byte)ApplicationInfo.Version.Minor);
      bytes.Add((byte)ApplicationInfo.ProductCode.Client);
      bytes.Add((byte)ApplicationInfo.ProductCode.Product);
      bytes.Add(Sysinfo.get_prod((eHexConst.prod)ApplicationInfo.ProductCode.Value).HostCust);
      bytes.Add(Sysinfo.get_prod((eHexConst.prod)ApplicationInfo.ProductCode.Value).HostProd);
      int sectors = 0;
      foreach (ProgramSector sector in ApplicationData)
      {
        // Each table entry is the sector address, then its length, both as four little-endian
        // bytes, so address 0x00012000 is written 00 20 01 00.
        bytes.AddRange(new List<byte>() { (byte)sector.Address, (byte)(sector.Address >> 8), (byte)(sector.Address >> 16), (byte)(sector.Address >> 24) });
        bytes.AddRange(new List<byte>() { (byte)(sector.Data.Length), (byte)(sector.Data.Length >> 8), (byte)(sector.Data.Length >> 16), (byte)(sector.Data.Length >> 24) });
        sectors++;
      }

      if (sectors > 8)
      {
        throw new InvalidDataException("Firmware has more sectors than the header table can hold");
      }

      // Pads to exactly 8 table entries.
      for (int s = sectors; s < 8; s++)
      {
        // Unused entries get zero address and zero length. This keeps the table at 64 bytes, so
        // sector data begins at offset 70.
        bytes.AddRange(new byte[4]);
        bytes.AddRange(new byte[4]);
      }

      foreach (ProgramSector sector in ApplicationData)
      {
        // Sector bytes follow in table order with no padding, so each sector starts at 70 plus the
        // lengths of the sectors before it.
        bytes.AddRange(sector.Data);
      }
      return bytes.ToArray();
    }

    public void Open(String filePath)
    {
      FilePath = filePath;
      if (!File.Exists(FilePath))
      {
        throw new FileNotFoundException("File not found", FilePath);
      }

      ParseEhex(FilePath);
    }
    #endregion
  }

  public class FirmwareFileV2 : FirmwareFile
  {
    public FirmwareFileV2(string path) : base(path)
    {

    }

    public FirmwareFileV2(byte[] bytes) : base(bytes)
    {

    }

    protected override byte[] CreateProgramData()
    {
      List<byte> bytes = new List<byte>();

      // Layout matches the base image, with this format byte in front and a CRC after the table,
      // so sector data starts at offset 73.
      bytes.Add(2); //V2 of the file format

      bytes.Add((byte)ApplicationInfo.Version.Major);
      bytes.Add((byte)ApplicationInfo.Version.Minor);
      bytes.Add((byte)ApplicationInfo.ProductCode.Client);
      bytes.Add((byte)ApplicationInfo.ProductCode.Product);
      bytes.Add(Sysinfo.get_prod((eHexConst.prod)ApplicationInfo.ProductCode.Value).HostCust);
      bytes.Add(Sysinfo.get_prod((eHexConst.prod)ApplicationInfo.ProductCode.Value).HostProd);

      int sectors = 0;
      foreach (ProgramSector sector in ApplicationData)
      {
        bytes.AddRange(new List<byte>() { (byte)sector.Address, (byte)(sector.Address >> 8), (byte)(sector.Address >> 16), (byte)(sector.Address >> 24) });
        bytes.AddRange(new List<byte>() { (byte)(sector.Data.Length), (byte)(sector.Data.Length >> 8), (byte)(sector.Data.Length >> 16), (byte)(sector.Data.Length >> 24) });
        sectors++;
      }

      if (sectors > 8)
      {
        throw new InvalidDataException("Firmware has more sectors than the header table can hold");
      }

      for (int s = sectors; s < 8; s++)
      {
        bytes.AddRange(new byte[4]);
        bytes.AddRange(new byte[4]);
      }

      UInt16 crc = 0;
      for (int i = 0; i < bytes.Count; i++)
      {
        // The CRC-CCITT starts from 0 and covers everything written so far: the format byte, the
        // header and the full 64-byte table. It is stored low byte first.
        crc = GALLATROSerialPort.crc_ccitt_update(crc, bytes[i]);
      }
      bytes.AddRange(new List<byte>() { (byte)(crc), (byte)(crc >> 8) });

      foreach (ProgramSector sector in ApplicationData)
      {
        bytes.AddRange(sector.Data);
      }
      return bytes.ToArray();
    }

    public static FirmwareFileV2 Parse(byte[] data)
    {
      int index = 0;
      // Anything whose first byte is not the V2 format marker gives null. After this, index points
      // at the header.
      if (data[index++] != 2)
      {
        return null;
      }
      // The minimum size is 1 format byte, 4 version/product bytes, 2 host bytes, 8 entries of 8
      // bytes and 2 CRC bytes: 73 bytes.
      if (data.Length < 1 + 4 + 2 + 8 * 8 + 2)
      {
        return null;
      }
      FirmwareFileV2 file = new FirmwareFileV2(data);
      // Offsets mirror CreateProgramData: data[1] is Major, data[2] Minor, data[3] Client and
      // data[4] Product. The image stores no date.
      file.ApplicationInfo = new Device.Firmware(new Device.ProductCode(data[index + 3], data[index + 2]), new Device.Version(data[index + 0], data[index + 1]), null);
      index += 4;

      // Steps over the two host bytes.
      index += 2;


      uint[] sectorAddress = new uint[8];
      uint[] sectorLength = new uint[8];
      for (int i = 0; i < 8; i++)
      {
        // Entries start at offset 7 and take eight bytes each, with the length four bytes after
        // its address.
        sectorAddress[i] = data.ToUInt32(index, false);
        sectorLength[i] = data.ToUInt32(index+4, false);
        index += 8;
      }
      // Steps over the stored CRC, so index is now 73, the start of sector data.
      index += 2; //CRC

      List<ProgramSector> sectors = new List<ProgramSector>();
      for (int i = 0; i < 8; i++)
      {
        // Zero-length entries are the padding written by CreateProgramData and are skipped. A
        // length larger than the bytes left returns null instead of reading past the array.
        if (sectorLength[i] != 0)
        {
          if (sectorLength[i] > (uint)(data.Length - index))
          {
            return null;
          }
          ProgramSector sector = new ProgramSector { Address = sectorAddress[i] };
          sector.Data = new byte[sectorLength[i]];
          Array.Copy(data, index, sector.Data, 0, sector.Data.Length);
          index += sector.Data.Length;
          sectors.Add(sector);
        }
      }
      file.ApplicationData = sectors;
      return file;
    }
  }

  public class ProgramSector
  {
    /// <summary>
    /// The address of Data's first byte, as read from an [E] line or from the image table.
    /// </summary>
    public UInt32 Address { get; set; }
    public byte[] Data { get; set; }
  }
}
