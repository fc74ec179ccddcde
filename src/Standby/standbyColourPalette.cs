/*
 * Loads the named RGB colours from ColourPalette.json once, on first use, and resolves them by id
 * or name to System.Drawing colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Standby
{
    public class StandbyColourPalette
    {
        private static StandbyColourPalette palette = build();

        public class StandbyColour
        {
            public string name { get; set; }
            public int id { get; set; }
            public int R { get; set; }
            public int G { get; set; }
            public int B { get; set; }

            //return System.Drawing.Color
            public Color ToColor()
            {
                // Components are used as given and made fully opaque; a value outside 0 to 255
                // makes FromArgb throw ArgumentException.
                return Color.FromArgb(R, G, B);
            }
        }
        public List<StandbyColour> colours { get; set; }

        private static StandbyColourPalette build()
        {
            string sbCPPath = Path.Combine(OBNOVO.Globals.GetApplicationDirectory(), OBNOVO.Globals.GetFilesDirectoryPath(), "Standby T4", "Item Types", "ColourPalette.json");

            if (File.Exists(sbCPPath))
            {
                string a, b;
                return OBNOVO.JsonOperations.GetColourPalleteJsonObject(File.ReadAllText(sbCPPath), out a, out b);
            }

            // Without the file, static initialisation fails and every later lookup throws
            // TypeInitializationException.
            throw new Exception("ColourPalette build fail");
        }

        public static Color GetColour (int id)
        {
            // An unknown id gives Color.Empty, not black, and a duplicate id resolves to the first
            // entry.
            return palette.colours.Where(x => x.id == id).FirstOrDefault()?.ToColor() ?? Color.Empty;
        }

        public static Color GetColour (String name)
        {
            // The name must match exactly, case included, and the first match wins.
            return palette.colours.Where(x => x.name == name).FirstOrDefault()?.ToColor() ?? Color.Empty;
        }
    }
}
