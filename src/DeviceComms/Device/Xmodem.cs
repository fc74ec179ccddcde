/*
 * Defines firmware identity values and plain records that describe a device's flash layout, stored
 * files, device info and log entries. Version, ProductCode and Firmware are structs with value
 * equality. Version also orders by Major, then Minor, and Firmware compares its product code,
 * version and date field by field. Every Equals override here casts obj inside a try block, so a
 * null or mismatched object compares unequal instead of throwing. LogEntry keeps only a raw byte
 * array and decodes each field from fixed offsets on every read.
 */
using SerialPortTools;
using System;

namespace DeviceComms.Device
{
  public struct Version
  {
    public int Major { get; set; }
    public int Minor { get; set; }

    public Version(int Major, int Minor)
    {
      this.Major = Major;
      this.Minor = Minor;
    }

    /// <summary>
    /// Splits a packed 16-bit value: the high byte becomes Major and the low byte Minor, so 0x0203
    /// gives Major 2, Minor 3.
    /// </summary>
    public Version(ushort Version)
    {
      Major = Version >> 8;
      Minor = (byte)Version;
    }

    public override string ToString()
    {
      // Writes Major, the letter V, then Minor with no padding, so Major 1, Minor 2 prints as 1V2.
      return Major.ToString() + "V" + Minor.ToString();
    }

    public static bool operator ==(Version c1, Version c2) => c1.Equals(c2);
    public static bool operator !=(Version c1, Version c2) => !c1.Equals(c2);

    public static bool operator >(Version c1, Version c2)
    {
      // Compares Major first and falls back to Minor only when the Majors match, so 2V0 > 1V9 is
      // true.
      return ((c1.Major > c2.Major) || ((c1.Major == c2.Major) && (c1.Minor > c2.Minor)));
    }

    public static bool operator <(Version c1, Version c2)
    {
      return ((c1.Major < c2.Major) || ((c1.Major == c2.Major) && (c1.Minor < c2.Minor)));
    }

    public static bool operator >=(Version c1, Version c2)
    {
      // Built from == and >, so it stays consistent with Equals, which compares both fields.
      return c1 == c2 || c1 > c2;
    }

    public static bool operator <=(Version c1, Version c2)
    {
      return c1 == c2 || c1 < c2;
    }

    public override bool Equals(object obj)
    {
      // Casting a null or non-Version obj throws, and the catch turns that into false rather than
      // letting Equals throw.
      try
      {
        return (Major == ((Version)obj).Major) && (Minor == ((Version)obj).Minor);
      }
      catch
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      // Mixes both fields with the 17/23 scheme, so Versions that are equal under Equals always
      // share a hash.
      int hash = 17;
      hash = hash * 23 + this.Major.GetHashCode();
      hash = hash * 23 + this.Minor.GetHashCode();
      return hash;
    }
  }

  public struct ProductCode
  {
    public int Product { get; set; }
    public int Client { get; set; }
    public int Value
    {
      // Packs Client into the high byte and Product into the low byte: Client 1 with Product 5
      // gives 0x105 (261).
      get { return (Client << 8) + Product; }
    }

    public ProductCode(int Product, int Client)
    {
      this.Product = Product;
      this.Client = Client;
    }

    public static bool operator ==(ProductCode c1, ProductCode c2) => c1.Equals(c2);
    public static bool operator !=(ProductCode c1, ProductCode c2) => !c1.Equals(c2);

    public override bool Equals(object obj)
    {
      try
      {
        // Two codes are equal when their packed Value matches. Any cast failure, including a null
        // obj, yields false.
        int comp1, comp2;
        comp1 = this.Value;
        comp2 = ((ProductCode)obj).Value;
        return comp1 == comp2;
      }
      catch
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      int hash = 17;
      hash = hash * 23 + this.Product.GetHashCode();
      hash = hash * 23 + this.Client.GetHashCode();
      return hash;
    }
  }

  public struct Firmware
  {
    public ProductCode ProductCode { get; set; }
    public Version Version { get; set; }
    public DateTime? Date { get; set; }

    public Firmware(ProductCode ProductCode, Version Version, DateTime? Date)
    {
      this.Version = Version;
      this.ProductCode = ProductCode;
      this.Date = Date;
    }

    public static bool operator ==(Firmware c1, Firmware c2) => c1.Equals(c2);
    public static bool operator !=(Firmware c1, Firmware c2) => !c1.Equals(c2);

    public override bool Equals(object obj)
    {
      try
      {
        // Requires matching product code, version and date. Two null dates compare equal under
        // lifted nullable equality.
        return (ProductCode == ((Firmware)obj).ProductCode) && (Version == ((Firmware)obj).Version) && (Date == ((Firmware)obj).Date);
      }
      catch
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      int hash = 17;
      // Date is left out of the hash. This stays consistent with Equals, because equal Firmware
      // values already agree on the two hashed fields.
      hash = hash * 23 + this.ProductCode.GetHashCode();
      hash = hash * 23 + this.Version.GetHashCode();
      return hash;
    }
  }

  public class FlashPartition
  {
    public Int32 Address { get; set; }
    public Int32 Length { get; set; }

    public static bool operator ==(FlashPartition c1, FlashPartition c2) => c1.Equals(c2);
    public static bool operator !=(FlashPartition c1, FlashPartition c2) => !c1.Equals(c2);

    public override bool Equals(object obj)
    {
      try
      {
        // Partitions match only when both start address and length are equal.
        return (Address == ((FlashPartition)obj).Address) && (Length == ((FlashPartition)obj).Length);
      }
      catch
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      int hash = 17;
      hash = hash * 23 + this.Address.GetHashCode();
      hash = hash * 23 + this.Length.GetHashCode();
      return hash;
    }
  }

  public class FlashInfo
  {
    public enum StateEnum
    {
      Unset,
      UnknownFlash,
      FlashError,
      OK,
    }
    public StateEnum state { get; set; }
    public Int32 ID { get; set; }
    public Int32 Size { get; set; }
    public Int32 PageSize { get; set; }
    public Int32 SectorSize { get; set; }

    public FlashPartition Firmware { get; set; }
    public FlashPartition Settings { get; set; }
    public FlashPartition Config1 { get; set; }
    public FlashPartition Config2 { get; set; }
    public FlashPartition Logging { get; set; }
  }

  public class ConfigInfo
  {
    /// <summary>
    /// Marked as flags, but Invalid is zero, so it is the value when no bit is set, and Valid is
    /// the only defined bit.
    /// </summary>
    [Flags()]
    public enum StateEnum
    {
      Invalid = 0,
      Valid = 1,
    }
    public StateEnum state { get; set; }
    public String Name { get; set; }
    public int Size { get; set; }
    public ushort OriginalCRC { get; set; }
    public ushort ModifiedCRC { get; set; }
  }

  public class FlashFilesInfo
  {
    public enum StateEnum
    {
      Ready = 1,
    }
    public StateEnum state { get; set; }
    public Byte Count { get; set; }
    public UInt32? FlashAddress { get; set; }
    public UInt32? FileID { get; set; }
    public UInt32 Length { get; set; }
    public UInt16 CRC { get; set; }
    public TypeEnum Type { get; set; }
    public enum TypeEnum
    {
      Configuration,
      FilesInfo,
      FirmwareEhex,
      FirmwareEbin,
      AudioFile,
      T4Firmware,
      Resource,
      SirenTones,
      Icon,
      Image,
      FirmwareEbinV2,
      /// <summary>
      /// FirmwareEbinV2 gets 10 implicitly, so the explicit 0xB continues the sequence at 11.
      /// </summary>
      DeviceConfig = 0xB,
      Uknown = 0xff
    }
    public Byte[] MD5Checksum { get; set; }
  }

  public class FlashFilesInfoConfig : FlashFilesInfo
  {
    public UInt32 configSize { get; set; }
    public UInt16 OriginalCRC { get; set; }
    public UInt16 ModifiedCRC { get; set; }
  }

  public class FlashFilesInfoEbin : FlashFilesInfo
  {
    public ProductCode ProductCode { get; set; }
    public Version Version { get; set; }
  }

  public class FlashFilesAudio : FlashFilesInfo
  {
    public Byte Index { get; set; }
  }

  public class FlashFilesImage : FlashFilesInfo
  {
    public UInt16 Index { get; set; }
  }

  public class FlashFilesDeviceConfig : FlashFilesInfo
  {
    public Byte Version { get; set; }
    public UInt16 ModuleID { get; set; }
  }

  public class LoggingInfo
  {
    public int Count { get; set; }
  }

  public class DeviceInfo
  {
    public Byte[] UID { get; set; }

    /// <summary>
    /// Each value is a single bit, and they combine with |, so a device reporting both options has
    /// HardwareCode 0x03.
    /// </summary>
    [Flags()]
    public enum OptionsEnum
    {
      GPSSupport        = 0x01,
      V3FileHanlding    = 0x02,
    }

    public Int32 SerialNumber { get; set; }

    public Firmware PrimaryBoot { get; set; }
    public Firmware SecondaryBoot { get; set; }
    public Firmware Application { get; set; }

    public OptionsEnum HardwareCode { get; set; }
  }

  public class FlashFirmwareInfo
  {
    public enum StateEnum
    {
      UnChecked,
      Valid,
      Invalid,
    }
    public StateEnum State { get; set; }
    public Version Version { get; set; }
    public ProductCode Product { get; set; }
    public UInt32 Length { get; set; }
    public UInt16 CRC { get; set; }
    public Byte[] MD5Checksum { get; set; }
  }

  /// <summary>
  /// Every accessor returns null while Data is null. Otherwise it reads fixed offsets, so a Data
  /// too short for the offset being read throws IndexOutOfRangeException.
  /// </summary>
  public class LogEntry
  {
    public UInt32? LogID
    {
      get
      {
        // Bytes 0 to 3 are little-endian, so 01 00 00 00 gives LogID 1.
        return Data == null ? null : (uint?)(Data[0] + ((uint)Data[1] << 8) + ((uint)Data[2] << 16) + ((uint)Data[3] << 24));
      }
    }
    public Byte? Version
    {
      get
      {
        return Data == null ? null : (byte?)(Data[4]);
      }
    }
    public Byte? Length
    {
      get
      {
        return Data == null ? null : (byte?)(Data[5]);
      }
    }
    public DateTime? Stamp
    {
      get
      {
        // Bytes 6 to 9 are a little-endian count of Unix seconds. The DateTime taken from the
        // DateTimeOffset holds the UTC clock time with Kind Unspecified.
        return Data == null ? null : (DateTime?)(DateTimeOffset.FromUnixTimeSeconds((long)(Data[6] + (Data[7] << 8) + (Data[8] << 16) + (Data[9] << 24))).DateTime);
      }
    }
    public UInt16? ModuleID
    {
      get
      {
        // Little-endian 16-bit value: Data[10] is the low byte and Data[11] the high byte.
        return Data == null ? null : (UInt16?)(Data[10] + (Data[11] << 8));
      }
    }
    public Byte? ModuleType
    {
      get
      {
        return Data == null ? null : (Byte?)(Data[12]);
      }
    }
    public Byte[] Data { get; set; }
    public LogEntry() { }
    /// <summary>
    /// Allocates a zero-filled buffer of the given size for the caller to fill.
    /// </summary>
    public LogEntry(Byte length)
    {
      Data = new Byte[length];
    }
    public LogEntry(Byte[] data)
    {
      // Keeps the caller's array reference, so later changes to that array show through the
      // accessors.
      Data = data;
    }

  }
}
