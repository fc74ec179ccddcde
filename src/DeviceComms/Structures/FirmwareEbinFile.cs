/*
 * Wraps raw ebin firmware bytes and decodes product code and version from fixed header offsets on
 * every access. Type always reports FirmwareEbin.
 */
using System;

namespace DeviceComms.Structures
{
  class FirmwareEbinFile : IDownloadableFile
  {
    public byte[] Data
    {
      get
      {
        return _Data;
      }
    }

    public Device.ProductCode ProductCode
    {
      get
      {
        // Byte 2 is passed as Product and byte 1 as Client. Version below takes Major from byte 3
        // and Minor from byte 4.
        return new Device.ProductCode(this._Data[2], this._Data[1]);
      }
    }

    public Device.Version Version
    {
      get
      {
        return new Device.Version(this._Data[3], this._Data[4]);
      }
    }

    byte[] _Data;
    public GALLATROFile.TypeEnum Type
    {
      get
      {
        return GALLATROFile.TypeEnum.FirmwareEbin;
      }
    }

    public string FilePath => _filePath;
    string _filePath;

    public FirmwareEbinFile(byte[] data)
    {
      _Data = data;
    }

    public FirmwareEbinFile(byte[] data, string filePath)
    {
      this._Data = data;
      this._filePath = filePath;
    }
  }
}
