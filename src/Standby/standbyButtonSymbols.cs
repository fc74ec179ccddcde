/*
 * Loads the icon list from ButtonSymbols.json once, on first use, and looks icons up by id for
 * StandbyButtonObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Standby
{
    public class StandbyButtonSymbols
    {
        private static StandbyButtonSymbols symbols = build();

        public class icon
        {
            public string name { get; set; }
            public int id { get; set; }
            public string character { get; set; }
        }
        public List<icon> icons { get; set; }

        private static StandbyButtonSymbols build()
        {
            string sbBSPath = Path.Combine(OBNOVO.Globals.GetApplicationDirectory(), OBNOVO.Globals.GetFilesDirectoryPath(), "Standby T4", "Item Types", "Button Objects", "Icons", "ButtonSymbols.json");

            if (File.Exists(sbBSPath))
            {
                string a, b;
                return OBNOVO.JsonOperations.GetButtonSymbolsJsonObject(File.ReadAllText(sbBSPath), out a, out b);
            }

            // A missing file makes static initialisation fail, so every later use of the class
            // throws TypeInitializationException.
            throw new Exception("ButtonSymbols build fail");
        }

        public static icon GetIcon (int id)
        {  
            // Returns null when no icon has the id; with duplicate ids, the first in file order
            // wins.
            return symbols.icons.Where(x => x.id == id).FirstOrDefault();
        }
    }
}
