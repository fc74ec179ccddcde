/*
 * Exposes a file's type, path and raw bytes as read-only properties.
 */
using System;

namespace DeviceComms.Structures
{
    public interface IDownloadableFile
    {
        GALLATROFile.TypeEnum Type { get; }
        string FilePath { get; }
        byte[] Data { get; }        
    }
}
