/*
 * Loads button-object descriptions from JSON files once, on first use of the class, and renders
 * them as images. Each description holds symbol ids and palette colour ids as strings. Its colour
 * properties turn those ids into colours through StandbyColourPalette, and GetImagePaths turns
 * symbol ids into SVG icon files through StandbyButtonSymbols. Draw combines the two: it fills a
 * frame and an inner rounded rectangle, then recolours each SVG symbol, scales it to a common
 * height and places the symbols side by side in the centre.
 */
using OBNOVO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace Standby
{
    public class StandbyButtonObjects
    {
        /// <summary>
        /// Static initialisation runs build when the class is first used; an exception there
        /// surfaces as a TypeInitializationException and leaves the class unusable for the rest of
        /// the process.
        /// </summary>
        private static StandbyButtonObjects objects = build();

        /// <summary>
        /// One entry of a button-object JSON file: the lowercase string members hold the raw
        /// values, and path is filled in after parsing, from the file's own location.
        /// </summary>
        public struct ButtonObjectJSON
        {
            public string symbolOFF1 { get; set; }
            public string symbolOFF2 { get; set; }
            public string symbolON1 { get; set; }
            public string symbolON2 { get; set; }
            public string frameColourOFF0 { get; set; }
            public string frameColourOFF1 { get; set; }
            public string buttonColourOFF { get; set; }
            public string symbolColourOFF { get; set; }  
            public string frameColourON0 { get; set; }
            public string frameColourON1 { get; set; }
            public string buttonColourON { get; set; }
            public string symbolColourON { get; set; }
            public string category { get; set; }
            public string path { get; set; }
            /// <summary>
            /// Both name and id depend on path, which build sets; with path null, name is null and
            /// reading id fails.
            /// </summary>
            public string name => Path.GetFileNameWithoutExtension(path);
            public int id 
            {
                get
                {
                    // The id is the text after the last underscore: a file named Item_12 gives 12,
                    // while Item or Item_a gives -1.
                    string value = this.name.Split('_').LastOrDefault();
                    int id = -1;

                    if (Int32.TryParse(value, out id))
                    {
                        return id;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            /// <summary>
            /// Each colour property parses its string as a palette id; a blank or non-numeric
            /// string, or an id the palette lacks, yields Color.Empty.
            /// </summary>
            public Color FrameColourOFF0 { 
                get 
                {
                    if (int.TryParse(frameColourOFF0, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }                        
                    return Color.Empty;
                }
                set { } 
            }

            public Color FrameColourOFF1
            {
                get
                {
                    if (int.TryParse(frameColourOFF1, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }

            public Color FrameColourON0
            {
                get
                {
                    if (int.TryParse(frameColourON0, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }

            public Color FrameColourON1
            {
                get
                {
                    if (int.TryParse(frameColourON1, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }

            public Color ButtonColourOFF
            {
                get
                {
                    if (int.TryParse(buttonColourOFF, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }

            public Color ButtonColourON
            {
                get
                {
                    if (int.TryParse(buttonColourON, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }

            public Color SymbolColourOFF
            {
                get
                {
                    if (int.TryParse(symbolColourOFF, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }

            public Color SymbolColourON
            {
                get
                {
                    if (int.TryParse(symbolColourON, out int id))
                    {
                        return StandbyColourPalette.GetColour(id);
                    }

                    return Color.Empty;
                }
            }
        }

        /// <summary>
        /// Filled once by build and sorted by id, so ElementAt indexes follow id order.
        /// </summary>
        private List<ButtonObjectJSON> buttonObjects { get; set; }

        private static StandbyButtonObjects build()
        {
            List<StandbyButtonObjects.ButtonObjectJSON> jSONs = new List<StandbyButtonObjects.ButtonObjectJSON>();

            // Button object files live under the application's files directory in a fixed folder
            // chain; if that folder does not exist, the list stays empty instead of failing.
            string standbyButtonObjectsPath = Path.Combine(OBNOVO.Globals.GetApplicationDirectory(), OBNOVO.Globals.GetFilesDirectoryPath(), "Standby T4", "Item Types", "Button Objects");

            if (Directory.Exists(standbyButtonObjectsPath))
            {
                DirectoryInfo d = new DirectoryInfo(standbyButtonObjectsPath);

                // The extension test is case-sensitive, so only files ending exactly in .json are
                // read, and files with these two names are skipped.
                foreach (FileInfo file in d.GetFiles().Where(x => x.Extension == ".json" && x.Name != "ColourPalette.json" && x.Name != "ButtonSymbols.json"))
                {
                    StandbyButtonObjects.ButtonObjectJSON buttonObjectJSON;
                    string a, b;
                    // The text read is that of the first .json file whose base name matches the
                    // current file; the parser's two out strings are not used.
                    buttonObjectJSON = OBNOVO.JsonOperations.GetButtonObjectJsonObject(File.ReadAllText(d.GetFiles().Where(x => x.Extension == ".json" && Path.GetFileNameWithoutExtension(x.Name) == Path.GetFileNameWithoutExtension(file.Name)).FirstOrDefault().FullName), out a, out b);
                    // Setting path after parsing replaces any path value read from the JSON, so
                    // name and id come from the file name.
                    buttonObjectJSON.path = file.FullName;
                    jSONs.Add(buttonObjectJSON);
                }        
            }

            // OrderBy is a stable sort: entries whose id could not be parsed get -1 and come
            // first, and equal ids keep the directory listing order.
            return new StandbyButtonObjects
            {
                buttonObjects = new List<StandbyButtonObjects.ButtonObjectJSON>(jSONs.OrderBy(x => x.id))
            };
        }

        #region Drawing  

        /// <summary>
        /// Yields one path for each parsable symbol id that has an icon entry, so the result holds
        /// zero, one or two entries.
        /// </summary>
        private static void GetImagePaths(StandbyButtonObjects.ButtonObjectJSON buttonObject, bool active, out string[] imagePaths)
        {
            List<int> ids = new List<int>();
            string[] paths;

            // When active, an empty first ON symbol falls back to the OFF symbols; a first ON
            // symbol that is non-empty but unparsable is skipped, and the second is still tried.
            if (active)
            {
                if (String.IsNullOrEmpty(buttonObject.symbolON1))
                {
                    GetImagePaths(buttonObject, false, out imagePaths);
                    return;
                }
                else if (Int32.TryParse(buttonObject.symbolON1, out int id))
                {
                    ids.Add(id);
                }
                if (Int32.TryParse(buttonObject.symbolON2, out int id2))
                {
                    ids.Add(id2);
                }
            }
            else
            {
                if (Int32.TryParse(buttonObject.symbolOFF1, out int id))
                {
                    ids.Add(id);
                }
                if (Int32.TryParse(buttonObject.symbolOFF2, out int id2))
                {
                    ids.Add(id2);
                }
            }

            // Slots follow the parsed ids in order, symbol 1 before symbol 2, which is the
            // left-to-right order Draw uses.
            paths = new string[ids.Count];

            for (int i = 0; i < paths.Length; i++)
            {
                var icon = StandbyButtonSymbols.GetIcon(ids[i]);
                if (icon != null)
                {
                    string path = Path.Combine(OBNOVO.Globals.GetApplicationDirectory(), OBNOVO.Globals.GetFilesDirectoryPath(), "Standby T4", "Item Types", "Button Objects", "Icons", icon.name);
                    // Ids with no icon entry leave a null slot, which is dropped below.
                    paths[i] = path;
                }
            }

            imagePaths = paths.Where(p => p != null).ToArray();
        }

        private static void FillRoundedRectangle(Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
                throw new ArgumentNullException("graphics");
            if (brush == null)
                throw new ArgumentNullException("brush");
            using (GraphicsPath path = RoundedRect(bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }

        /// <summary>
        /// Arcs are added clockwise from the top-left corner. For bounds (0,0,98,98) and radius 20,
        /// the 40-pixel arc square sits at (0,0), (58,0), (58,58) and (0,58), and CloseFigure adds
        /// the left edge.
        /// </summary>
        private static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            int diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            Rectangle arc = new Rectangle(bounds.Location, size);
            GraphicsPath path = new GraphicsPath();

            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// Recolours every painted property of each element and, by recursing, of its descendants;
        /// properties set to None stay None, so unfilled or unstroked shapes keep their look.
        /// </summary>
        private static void colourSVGImage(IEnumerable<Svg.SvgElement> nodes, Svg.SvgPaintServer colorServer)
        {
            foreach (var node in nodes)
            {
                if (node.Fill != Svg.SvgPaintServer.None)
                    node.Fill = colorServer;
                if (node.Color != Svg.SvgPaintServer.None)
                    node.Color = colorServer;
                if (node.Stroke != Svg.SvgPaintServer.None)
                    node.Stroke = colorServer;

                colourSVGImage(node.Descendants(), colorServer);
            }
        }

        #endregion
        //operations

        public static int Count()
        {
            return objects.buttonObjects.Count;
        }

        public static StandbyButtonObjects.ButtonObjectJSON ElementAt(int index)
        {
            // An index outside 0 to Count-1 makes the list throw ArgumentOutOfRangeException.
            return objects.buttonObjects[index];
        }

        public static ButtonObjectJSON ByID(int id)
        {
            // With no match, FirstOrDefault returns a default struct whose strings are all null,
            // path included.
            return objects.buttonObjects.Where(x => x.id == id).FirstOrDefault();
        }

        public static Image Draw(ButtonObjectJSON buttonObject, bool active, byte frame, Size size)
        {
            string[] paths = null;

            // paths may be empty, in which case only the frame and button are drawn.
            GetImagePaths(buttonObject, active, out paths);

            Color symbolColour;
            Color frameColour;
            Color buttonColour;

            // A missing colour comes through as Color.Empty, which is fully transparent, so that
            // part of the button does not show.
            symbolColour = active ? buttonObject.SymbolColourON : buttonObject.SymbolColourOFF;

            // Any non-zero frame value selects the second frame colour of the current state.
            frameColour = active ? (frame == 0 ? buttonObject.FrameColourON0 : buttonObject.FrameColourON1) : (frame == 0 ? buttonObject.FrameColourOFF0 : buttonObject.FrameColourOFF1);

            buttonColour = active ? buttonObject.ButtonColourON : buttonObject.ButtonColourOFF;
            

            // Calculate the coordinates for the center of the target image
            Image targetImage = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(targetImage))
            {
                // Padding and corner radius scale with height by integer division: a height of 200
                // gives 7 and 20, and a height of 100 gives 3 and 10.
                int padding = size.Height * 7 / 200;
                int cornerRadius = size.Height * 20 / 200;

                // The outer rectangle stops two pixels short of the right and bottom edges, which
                // leaves those pixels transparent.
                Rectangle rect = new Rectangle(0, 0, size.Width - 2, size.Height - 2);

                // For a 200 by 200 image this gives an outer rectangle 198 wide at (0,0) and an
                // inner one 184 wide at (7,7), both with the same corner radius.
                Rectangle innerRect = new Rectangle(rect.X + padding, rect.Y + padding, rect.Width - (padding * 2), rect.Height - (padding * 2));

                FillRoundedRectangle(g, new SolidBrush(frameColour), rect, cornerRadius);
                FillRoundedRectangle(g, new SolidBrush(buttonColour), innerRect, cornerRadius);

                // Scale the height of the symbol so that it's equal to each of the sides of padding of the button object.
                int imageHeight = (size.Height / 2) - (padding * 2);
                // For height 200 the symbol height is 100 - 14 = 86.
                Bitmap[] bitmaps = new Bitmap[paths.Length];

                //get the bitmaps we need to draw on the target
                for (int i = 0; i < paths.Length; i++)
                {
                    // Each symbol file is opened as SVG, every painted element is set to the
                    // symbol colour, and the document is rendered at its own size before scaling.
                    var svgDoc = Svg.SvgDocument.Open(paths[i]);
                    colourSVGImage(svgDoc.Descendants(), new Svg.SvgColourServer(symbolColour));
                    Bitmap bitmapImage = svgDoc.Draw(); //this could be any image type.

                    // The width keeps the aspect ratio at the new height: a 50 by 100 render
                    // scaled to height 86 gets width 50 / (100 / 86) = 43.
                    decimal scale = (decimal)bitmapImage.Size.Width / ((decimal)bitmapImage.Size.Height / imageHeight);

                    bitmaps[i] = new Bitmap(bitmapImage, new Size((int)Math.Round(scale, MidpointRounding.AwayFromZero), imageHeight));
                }


                // Symbols sit edge to edge and the group is centred: two 43-pixel symbols on a 200
                // by 200 image total 86, so drawing starts at x = 57, y = 57.
                int totalWidth = bitmaps.Sum(x => x.Size.Width);
                int y = (size.Height - imageHeight) / 2;
                int x = (size.Width - totalWidth) / 2;

                //Put each of the bitmaps on the target
                for (int i = 0; i < paths.Length; i++)
                {
                    g.DrawImage(bitmaps[i], new PointF(x, y));
                    // Advancing x by each width keeps the symbols in path order, left to right,
                    // with no gap.
                    x += bitmaps[i].Width;
                }
            }            

            return targetImage;
        }
    }
} 
