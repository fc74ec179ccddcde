// Stand-in for the firmware-image (.ehex) reader library, which is not available here. It finds the
// application information block of an image by its marker and reads the product, client, version,
// date and time out of it with the offsets that sysinfo names. Only the members the program calls.
using System.IO;
using System.Linq;

namespace SharedEhex
{
    public static class ehex
    {
        public class ImageInfo
        {
            public bool ProductSet;
            public int Product, Client, Major, Minor;
            public string Date, Time;
            public ushort Version => (ushort)((Major << 8) | (Minor & 0xFF));
        }

        public class SourceInfo
        {
            public ImageInfo App = new ImageInfo();
            public ImageInfo SecBoot = new ImageInfo();
        }

        /// <summary>Reads the information blocks of an image; null when the file or its application block is missing.</summary>
        public static SourceInfo load_si(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            byte[] data = File.ReadAllBytes(path);
            var blocks = sysinfo.LocateMagicNums(data, eHexConst.AppMagic);
            if (blocks.Count == 0) return null;
            var si = new SourceInfo();
            si.App = Read(data, (int)blocks[0], sysinfo.sx_app_client_code, sysinfo.sx_app_product_code);
            if (blocks.Count > 1)
                si.SecBoot = Read(data, (int)blocks.Last(), sysinfo.sx_boot_client_code, sysinfo.sx_boot_product_code);
            return si;
        }

        private static ImageInfo Read(byte[] data, int offset, int clientAt, int productAt)
        {
            if (offset + sysinfo.s3_5_date + 11 > data.Length) return new ImageInfo();
            var bi = sysinfo.bi_from_sysinfo(data, offset);
            return new ImageInfo
            {
                ProductSet = true,
                Client = data[offset + clientAt],
                Product = data[offset + productAt],
                Major = bi.VerMajor,
                Minor = bi.VerMinor,
                Date = bi.Date,
                Time = bi.Time
            };
        }
    }
}
