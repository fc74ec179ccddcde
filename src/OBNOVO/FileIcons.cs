/*
 * Loads every file in the icons subfolder of the files directory whose extension is exactly ".png"
 * (the comparison is case-sensitive) into a dictionary keyed by file name without extension. This
 * happens once, when the class is first used. Images are then handed out by key, and the default
 * lookup falls back to the "defaultModule" entry.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace OBNOVO
{
    class FileIcons
    {
        public FileIcons() { }

        Dictionary<string, Image> Icons = null;
                
        static FileIcons fileIcons = build();

        static FileIcons build()
        {
            string pth = Path.Combine(Globals.GetFilesDirectoryPath(), "icons");
            var files = new DirectoryInfo(pth).GetFiles().Where(x => x.Extension == ".png").ToList();
            var images = new Dictionary<string, Image>();
            foreach(var file in files)
            {
                images.Add(Path.GetFileNameWithoutExtension(file.Name), Image.FromFile(file.FullName));
            }
            return new FileIcons { Icons=images};
        }

        public static Image GetImage(string key)
        {
            // An unknown key throws KeyNotFoundException.
            return fileIcons.Icons[key];
        }

        public static Image GetImageOrDefault(string key)
        {
            try { return fileIcons.Icons[key]; }
            catch(KeyNotFoundException) { return fileIcons.Icons["defaultModule"]; }
            
        }

    }
}
