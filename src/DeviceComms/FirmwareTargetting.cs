using System.IO;
using System.Linq;
using OBNOVO;
using eHex = SharedEhex.ehex;

namespace DeviceComms.Firmware
{
    /// <summary>
    /// Picks the newest firmware image in the firmware folder for a device's application product.
    /// </summary>
    public static class FirmwareTargetting
    {
        public static string GetLatestNXFirmware(eHexConst.prod application, string folder, ModuleCollection modules) => GetLatest(application, folder);

        public static string GetLatestNXEFirmware(eHexConst.prod application, string folder, ModuleCollection modules) => GetLatest(application, folder);

        /// <summary>The image of the same product or one of its alternatives with the highest version, or null.</summary>
        private static string GetLatest(eHexConst.prod application, string folder)
        {
            return Directory.GetFiles(folder ?? Globals.GetFirmwareDirectory())
                .Select(path => new { path, si = eHex.load_si(path) })
                .Where(f => f.si != null && ((eHexConst.prod)(ushort)((f.si.App.Client << 8) + f.si.App.Product)).IsAlternativeOf(application))
                .OrderByDescending(f => f.si.App.Version)
                .Select(f => f.path)
                .FirstOrDefault();
        }
    }
}
