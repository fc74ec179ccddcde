/*
 * Builds the editable picture of one screen module and lets the user select, drag and resize the
 * buttons on it. The constructor and ReloadControls wrap the screen's button modules in
 * editorButton objects; Draw paints the background, every unselected button with its icon and
 * text, and then the selected buttons at a preview position. MouseDown decides whether a drag is a
 * move or a gripper resize and records the start point. MouseMove records the latest point and
 * repaints, and MouseUp writes the final location and size back to the selected controls. Draw and
 * MouseUp both snap dragged edges to nearby static edges unless Alt is held.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using ListViewEx;
using System.Text.RegularExpressions;
using System.IO;

namespace OBNOVO
{
    public class editorScreen:editorControl
    {
        /// <summary>
        /// Pairs an edge kind with a coordinate. For a moving line the coordinate is where that
        /// edge of the selection currently lies; in a GetSnapLines result it is the static
        /// coordinate that the edge will be pulled to.
        /// </summary>
        struct EdgeLine
        {
            public EdgeEnum Edge { get; set; }
            public int Line { get; set; }

            public EdgeLine(EdgeEnum edge, int line)
            {
                Edge = edge;
                Line = line;
            }
        }

        enum EdgeEnum
        {
            Left,
            Right,
            Top,
            Bottom
        }

        /// <summary>
        /// Picks the canvas size from the moduleModeNum of the topmost ancestor, found by walking
        /// ParentModule links until one is null. Modes 0 and 3 give 800×480, 1 gives 320×240 and 2
        /// gives 480×272. Any other mode leaves both values at 0 and returns a 0×0 size.
        /// </summary>
        public override System.Drawing.Size Size
        {
            get
            {
                Module rootModule = Module.AncestorWhere(Module, x => x.ParentModule == null);
                int screenWidth = 0;
                int screenHeight = 0;

                if (rootModule.moduleModeNum == 0)
                {
                    screenWidth = 800;
                    screenHeight = 480;
                }
                else if(rootModule.moduleModeNum == 1)
                {
                    screenWidth = 320;
                    screenHeight = 240;
                }
                else if (rootModule.moduleModeNum == 2)
                {
                    screenWidth = 480;
                    screenHeight = 272;
                }
                else if (rootModule.moduleModeNum == 3)
                {
                    screenWidth = 800;
                    screenHeight = 480;
                }
                return new System.Drawing.Size(screenWidth, screenHeight);                
            }
        }

        /// <summary>
        /// Backing list behind Controls. ReloadControls clears and refills this same instance, so
        /// it is never replaced after the constructor.
        /// </summary>
        List<editorControl> _Controls;
        public IEnumerable<editorControl> Controls
        {
            get
            {
                return _Controls;
            }
        }
        /// <summary>
        /// Lazy query that is evaluated again on every enumeration. It yields only editorButton
        /// instances whose IsSelected is true, so any other editorControl is never treated as
        /// selected.
        /// </summary>
        public IEnumerable<editorControl> SelectedItems
        {
            get
            {
                return _Controls.Where(x => (x as editorButton)?.IsSelected == true);
            }
        }

        /// <summary>
        /// Keeps the module and creates one editorButton per button module, with Parent set to this
        /// screen, in the order the modules are found.
        /// </summary>
        public editorScreen(Module Screen)
        {
            this.Module = Screen;
            // The second half of the condition does not depend on x. When the screen's own
            // moduleType is 32, every child is taken; otherwise only children of type 86 are
            // taken.
            List<Module> modulesAll = new List<Module>(Screen.Children.Where(x => x.moduleType == 86 || Screen.moduleType == 32));
            Config groups = Screen.Settings.SingleOrDefault(x => x.ID == 8);
            var ParentModulegroups = Module.AncestorWhere(Screen, x => x.ParentModule == null);
            if (groups != null)
            {
                // Group modules from setting 8, if present, are appended after the children, so
                // they are listed and drawn after them.
                modulesAll.AddRange(((buttonGroupType)groups.valueObject).GetGroups());
            }

            _Controls = new List<editorControl>();
            foreach (Module module in modulesAll)
            {
                editorButton button = new editorButton(module);
                button.Parent = this;
                _Controls.Add(button);
            }
        }

        /// <summary>
        /// Rebuilds the button list from the current module tree, using the same selection rules as
        /// the constructor. New editorButton objects replace the old ones, so any selection or
        /// resizer state held by the old buttons is dropped before subscribers are told.
        /// </summary>
        public void ReloadControls()
        {
            List<Module> modulesAll = new List<Module>(Module.Children.Where(x => x.moduleType == 86 || Module.moduleType == 32));
            Config groups = Module.Settings.SingleOrDefault(x => x.ID == 8);
            var ParentModulegroups = Module.AncestorWhere(Module, x => x.ParentModule == null);
            if (groups != null)
            {
                modulesAll.AddRange(((buttonGroupType)groups.valueObject).GetGroups());
            }

            _Controls.Clear();
            foreach (Module module in modulesAll)
            {
                editorButton button = new editorButton(module);
                button.Parent = this;
                _Controls.Add(button);
            }

            // Notify the subscriber
            ControlsReloaded?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raised at the end of ReloadControls, after _Controls has been refilled.
        /// </summary>
        public event EventHandler ControlsReloaded;

        /// <summary>
        /// Renders the whole screen into a new bitmap that the caller owns. It also rebuilds
        /// frmConfig.controlRectangles with the bounds of the unselected controls. Selected
        /// controls are drawn last, shifted by the current drag delta and snapped, so the picture
        /// previews what MouseUp will commit.
        /// </summary>
        public override Image Draw()
        {
            Module parent = Module.ParentModule;
            // Orientation comes from setting 11 of the parent module when there is one, and from
            // the screen's own settings only at the top of the tree.
            Config orientationConfig = Module.Settings.Where(x => x.ID == 11).FirstOrDefault();
            if (parent != null)
            {
                orientationConfig = Module.ParentModule.Settings.Where(x => x.ID == 11).FirstOrDefault();
            }

            frmConfig.controlRectangles.Clear();
            int canvasWidth = Size.Width;
            int canvasHeight = Size.Height;
            if (orientationConfig != null)
            {
                // Orientation 0 keeps the mode size; 1, 2 and 3 all swap width and height, so an
                // 800×480 mode becomes a 480×800 canvas. Any other value keeps the unswapped size.
                int orientation = int.Parse(orientationConfig.value.ToString());
                switch (orientation)
                {
                    case 0:
                        canvasWidth = Size.Width;
                        canvasHeight = Size.Height;
                        break;
                    case 1:
                        canvasWidth = Size.Height;
                        canvasHeight = Size.Width;
                        break;
                    case 2:
                        canvasWidth = Size.Height;
                        canvasHeight = Size.Width;
                        break;
                    case 3:
                        canvasWidth = Size.Height;
                        canvasHeight = Size.Width;
                        break;
                }
            }

            // Keeps the unscaled size so the background fill below covers only the real screen
            // area even when the bitmap is doubled.
            int originCanvasWidth = canvasWidth;
            int originCanvasHeight = canvasHeight;
                        
            // While ptsButtonIsSelected is set the bitmap is twice as wide and twice as tall; the
            // extra area keeps the Bitmap default and receives no background fill.
            if (frmConfig.ptsButtonIsSelected)
            {
                canvasWidth = canvasWidth * 2;
                canvasHeight = canvasHeight * 2;
            }

            Image background = new Bitmap(canvasWidth, canvasHeight);
            using (Graphics graph = Graphics.FromImage(background))
            {
                // Reads colour setting 2 with SingleOrDefault, which throws if the screen has more
                // than one setting with that ID.
                ColourType colourType = (ColourType)Module.Settings.SingleOrDefault(x => x.ID == 2).valueObject;
                using (Brush backgroundBrush = new SolidBrush(colourType.Colour))
                {
                    graph.FillRectangle(backgroundBrush, new Rectangle(0, 0, originCanvasWidth, originCanvasHeight));
                }

                //Draw all controls (not selected)
                foreach (editorControl ctrl in Controls)
                {
                    // not selected control draw
                    if (!SelectedItems.Contains(ctrl))
                    {
                        // Only unselected controls are recorded in controlRectangles, each as its
                        // bounds paired with its module, in drawing order.
                        Rectangle rect = new Rectangle(ctrl.Location, ctrl.Size);
                        frmConfig.controlRectangles.Add((rect, ctrl.Module));

                        using (Image img = ctrl.Draw())
                        {
                            graph.DrawImage(img, rect);
                        }

                        Config configImageID = null;
                        Config configImageOffsetTop = null;
                        Config configImageOffsetLeft = null;
                        Config configImageColor = null;
                        Config configFlipBtl = null;
                        Config configFlipLft = null;
                        Config configTextMessage = null;
                        Config configTextColor = null;
                        Config configSizeAndFont = null;
                        enumPairType selectedFontProperty = null;
                        Config configFontLeftShift = null;
                        Config configFontTopShift = null;
                        // Icon settings are read from the button's own settings first; a child of
                        // type 82, handled below, replaces all six of them with its own setting
                        // IDs.
                        configImageID = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 49);
                        configImageOffsetTop = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 44); //image top shift
                        configImageOffsetLeft = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 45); //image left shift
                        configImageColor = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 46); //image color
                        configFlipBtl = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 51); //Flip Bottom
                        configFlipLft = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 52); //Flip Left

                        if (ctrl.Module.ParentModule.moduleName == "Diagnostic Button" || ctrl.Module.moduleName == "Diagnostic Button")
                        {
                            configImageColor = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 46); //image color
                        }

                        if (ctrl != null && ctrl.Module != null)
                        {
                            // When a type 82 child exists, its settings replace the button-level
                            // ones even when they are missing there, so a missing child setting
                            // becomes null and not the button's value.
                            if (ctrl.Module.Children?.Count() > 0)
                            {
                                Module ch = ctrl.Module.Children.FirstOrDefault(x => x.moduleType == 82);

                                if (ch != null)
                                {
                                    configImageID = ch.Settings.FirstOrDefault(x => x.ID == 49);
                                    configImageOffsetTop = ch.Settings.FirstOrDefault(x => x.ID == 5);
                                    configImageOffsetLeft = ch.Settings.FirstOrDefault(x => x.ID == 6);
                                    configImageColor = ch.Settings.FirstOrDefault(x => x.ID == 7);
                                    configFlipBtl = ch.Settings.FirstOrDefault(x => x.ID == 10);
                                    configFlipLft = ch.Settings.FirstOrDefault(x => x.ID == 9);
                                }
                            }
                        }

                        // Image drawing is cool
                        if (configImageID != null && !string.IsNullOrEmpty(configImageID.value) && configImageID.value != "255" && configImageID.value != "0")
                        {
                            // Reached only when an icon is set to a value other than empty, "0" or
                            // "255". getImageData can still return null, in which case no icon is
                            // drawn, or throw when no icon file exists.
                            Image imageData = getImageData(configImageID);

                            if (imageData != null)
                            {
                                int left = 0;
                                int top = 0;
                                // A missing or non-numeric offset falls back to 10 pixels, not 0,
                                // so an icon with no offset settings sits 10 pixels right of and
                                // below centre.
                                left = configImageOffsetLeft != null && int.TryParse(configImageOffsetLeft.value, out int ct) ? ct : 10;
                                top = configImageOffsetTop != null && int.TryParse(configImageOffsetTop.value, out int tt) ? tt : 10;

                                Color imageColor = Color.Black;
                                // A colour string that ColorTranslator cannot read is swallowed
                                // and the icon stays black.
                                if (configImageColor != null && !string.IsNullOrEmpty(configImageColor.valueObject.ToString()))
                                {
                                    try { imageColor = ColorTranslator.FromHtml(configImageColor.valueObject.ToString()); } catch { }
                                }

                                // Works on a copy so the flips and per-pixel edits do not touch
                                // imageData, which is disposed separately after drawing.
                                Bitmap bitmapData = new Bitmap(imageData);
                                if (configFlipBtl != null && configFlipBtl.value.ToString() == "1")
                                {
                                    // Rotate180FlipX gives the same result as a vertical flip. If
                                    // the left flip below is also set, the two together equal a
                                    // 180° rotation.
                                    bitmapData.RotateFlip(RotateFlipType.Rotate180FlipX);
                                }

                                if (configFlipLft != null && configFlipLft.value.ToString() == "1")
                                {
                                    bitmapData.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                }

                                // Turns the icon into a tinted alpha mask: each pixel takes the
                                // configured colour, and its brightness becomes its opacity. For
                                // example, a pixel of (90, 60, 30) averages to 60 and becomes the
                                // icon colour at alpha 60, while white becomes fully opaque.
                                for (int x = 0; x < bitmapData.Width; x++)
                                {
                                    for (int y = 0; y < bitmapData.Height; y++)
                                    {
                                        Color pixelColor = bitmapData.GetPixel(x, y);
                                        // Check if the pixel is fully black
                                        int average = (pixelColor.R + pixelColor.G + pixelColor.B) / 3;
                                        // An average of 0, 1 or 2 counts as black and becomes
                                        // fully transparent, so a black icon background
                                        // disappears.
                                        if(average > 2)
                                        {
                                            Color modifiedPixelColor = Color.FromArgb(average, imageColor.R, imageColor.G, imageColor.B); // Modify color
                                            bitmapData.SetPixel(x, y, modifiedPixelColor); // Set modified pixel
                                        }
                                        else
                                        {
                                            Color modifiedPixelColor = Color.FromArgb(0, imageColor.R, imageColor.G, imageColor.B); // Modify color
                                            bitmapData.SetPixel(x, y, modifiedPixelColor); // Set modified pixel
                                        }
                                    }
                                }

                                // Centres the icon inside the button and then adds the offsets.
                                // For example, a button at X=100 and 80 wide with a 32-pixel icon
                                // and default left offset gives 100 + 24 + 10 = 134.
                                int drawLeft = rect.X + (rect.Width - bitmapData.Width) / 2 + left;
                                int drawTop = rect.Y + (rect.Height - bitmapData.Height) / 2 + top;

                                Point drawPoint = new Point(drawLeft, drawTop);

                                graph.DrawImage(bitmapData, new Rectangle(drawPoint, bitmapData.Size));
                                bitmapData.Dispose();
                                imageData.Dispose();
                            }
                        }                        
                        // Text settings follow the same pattern as the icon: button-level IDs 3,
                        // 4, 34, 48 and 47 first, replaced by IDs 1, 2, 11, 13 and 12 when a child
                        // of type 88 exists.
                        configTextMessage = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 3); // Text Message
                        configTextColor = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 4); // Text Message Color

                        configSizeAndFont = ctrl.Module.Settings.FirstOrDefault(y => y.ID == 34); // Font
                        // Finds the font entry whose numeric value equals the font setting's
                        // value. int.Parse throws if that value is not an integer.
                        selectedFontProperty = configSizeAndFont.enumPairs.FirstOrDefault(x => x.value == int.Parse(configSizeAndFont.value));
                        configFontLeftShift = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 48); 
                        configFontTopShift = ctrl.Module.Settings.FirstOrDefault(x => x.ID == 47);

                        if (ctrl.Module.Children?.Count() > 0)
                        {
                            Module pt = ctrl.Module.Children.FirstOrDefault(x => x.moduleType == 88);
                            if (pt != null)
                            {
                                configTextMessage = pt.Settings.FirstOrDefault(x => x.ID == 1);
                                configTextColor = pt.Settings.FirstOrDefault(x => x.ID == 2);
                                configSizeAndFont = pt.Settings.FirstOrDefault(y => y.ID == 11);
                                selectedFontProperty = configSizeAndFont.enumPairs.FirstOrDefault(x => x.value == int.Parse(configSizeAndFont.value));
                                configFontLeftShift = pt.Settings.FirstOrDefault(x => x.ID == 13);
                                configFontTopShift = pt.Settings.FirstOrDefault(x => x.ID == 12);
                            }
                        }

                        /// get the string font list and make it a Lucida size 13 eg.
                        string pattern = @"(\D+)(\d+)";
                        if(selectedFontProperty == null)
                        {
                            // When the stored value has no matching entry, the entry with value 18
                            // is used instead.
                            selectedFontProperty = configSizeAndFont.enumPairs.FirstOrDefault(x => x.value == 18);
                        }

                        // The description is split into a non-digit part and the first run of
                        // digits after it. For example, "Lucida 13" gives the name "Lucida" and
                        // the size 13, which the 0.63 factor turns into about 8.19 points.
                        Match match = Regex.Match(selectedFontProperty.description, pattern);
                        string fontname = match.Groups[1].Value.Trim();
                        double fontSize = double.Parse(match.Groups[2].Value);
                        fontSize = fontSize * 0.63; // bit of adjustment to make fonts look similar to the runtime display

                        // Draw text over the button
                        if (configTextMessage != null)
                        {
                            // GetFont returns a new Font each time, so it is disposed after this
                            // button's text is drawn.
                            using (Font font = GetFont((float)fontSize, fontname))
                            {
                                using (Brush textBrush = new SolidBrush(ColorTranslator.FromHtml(configTextColor.valueObject.ToString())))
                                {
                                    // The two-character sequence backslash and n stored in the
                                    // text setting is turned into a real line break, and each
                                    // resulting piece is drawn as its own line.
                                    string[] lines = configTextMessage?.value.Replace("\\n", "\n").Split(new char[] { '\n' });
                                    // Centres the block of lines vertically using integer
                                    // arithmetic. For example, a 60-pixel button with 2 lines of
                                    // font height 14 starts at Location.Y + (60 − 28) / 2 =
                                    // Location.Y + 16.
                                    float y = ctrl.Location.Y + (ctrl.Size.Height - lines.Length * font.Height) / 2;

                                    foreach (string line in lines)
                                    {
                                        SizeF size = graph.MeasureString(line, font);
                                        // Each line is centred horizontally on its measured width,
                                        // then moved by the left shift and top shift settings,
                                        // which count as 0 when absent. A shift value that is
                                        // present but not numeric makes float.Parse throw.
                                        float x = ctrl.Location.X + (ctrl.Size.Width - size.Width) / 2 + float.Parse(configFontLeftShift?.value ?? "0");
                                        float drawY = y + float.Parse(configFontTopShift?.value ?? "0");
                                        graph.DrawString(line, font, textBrush, x, drawY);
                                        y += font.Height;
                                    }
                                }
                            }
                        }
                    }
                }

                //Draw all controls (selected)
                int deltaWidth = lastPointer.X - moveStartPointer.X;
                // The drag delta is measured from the MouseDown point to the last MouseMove point.
                // Both points are in the same coordinates, so the screen's own Location cancels
                // out.
                int deltaHeight = lastPointer.Y - moveStartPointer.Y;

                List<EdgeLine> snapXLines = new List<EdgeLine>();
                List<EdgeLine> snapYLines = new List<EdgeLine>();

                // Holding Alt turns snapping off, so both lists stay empty and the selection
                // follows the mouse exactly.
                if (!Control.ModifierKeys.HasFlag(Keys.Alt))
                {
                    List<EdgeLine> deltaXSnappableMovingLines = new List<EdgeLine>();
                    foreach (EdgeLine item in GetXSnappableMovingLines())
                    {
                        // Each edge of the selection is shifted by the drag delta first, so
                        // snapping compares where the edge would land and not where it started.
                        deltaXSnappableMovingLines.Add(new EdgeLine(item.Edge, item.Line + deltaWidth));
                    }

                    List<EdgeLine> deltaYSnappableMovingLines = new List<EdgeLine>();
                    foreach (EdgeLine item in GetYSnappableMovingLines())
                    {
                        deltaYSnappableMovingLines.Add(new EdgeLine(item.Edge, item.Line + deltaHeight));
                    }

                    snapXLines = GetSnapLines(deltaXSnappableMovingLines, GetXSnappableStaticLines()).ToList();
                    snapYLines = GetSnapLines(deltaYSnappableMovingLines, GetYSnappableStaticLines()).ToList();
                }

                foreach (editorControl ctrl in SelectedItems)
                {
                    Point drawLoc = ctrl.Location;
                    System.Drawing.Size drawSize = ctrl.Size;

                    // When neither a move nor a resize is in progress, the selected control is
                    // drawn at its stored location and size.
                    if (isMoving)
                    {
                        drawLoc = new Point(drawLoc.X + deltaWidth, drawLoc.Y + deltaHeight);

                        if (snapXLines.Count > 0)
                        {
                            // Only the first snap line is used. A Left snap is listed before a
                            // Right snap, so left-edge alignment wins when both match. Every
                            // selected control gets the same X value.
                            drawLoc.X = snapXLines[0].Edge == EdgeEnum.Left ? snapXLines[0].Line : snapXLines[0].Line - ctrl.Size.Width;
                        }

                        if (snapYLines.Count > 0)
                        {
                            drawLoc.Y = snapYLines[0].Edge == EdgeEnum.Top ? snapYLines[0].Line : snapYLines[0].Line - ctrl.Size.Height;
                        }
                    }
                    else if (isResizing)
                    {
                        // Mirrors the resize arithmetic in MouseUp so the preview matches the
                        // committed result. A Middle gripper leaves that axis unchanged.
                        int newX = drawLoc.X;
                        int newY = drawLoc.Y;
                        int newWidth = drawSize.Width;
                        int newHeight = drawSize.Height;

                        int deltaMouseDownWidth = deltaWidth;
                        switch (selectedGripper.HPosition)
                        {
                            case buttonGripper.GripperPositionHorizontalEnum.Left:
                                if (snapXLines.Count > 0)
                                {
                                    if (snapXLines[0].Edge == EdgeEnum.Left)
                                    {
                                        deltaMouseDownWidth = snapXLines[0].Line - drawLoc.X;
                                    }
                                }
                                // Left gripper: X moves by the delta and the width shrinks by the
                                // same amount, so the right edge stays put. For example, X=100 and
                                // width 80 dragged by −20 become X=80 and width 100; a left snap
                                // to 95 instead gives a delta of −5, so X=95 and width 85.
                                newX = drawLoc.X + deltaMouseDownWidth;
                                newWidth = drawSize.Width - deltaMouseDownWidth;
                                break;
                            case buttonGripper.GripperPositionHorizontalEnum.Middle:
                                newX = drawLoc.X;
                                newWidth = drawSize.Width;
                                break;
                            case buttonGripper.GripperPositionHorizontalEnum.Right:
                                // Right gripper: the width grows by the delta. A right snap line
                                // sets the width so the right edge lands on it; for example, a
                                // line at 190 with X=100 gives width 90.
                                deltaMouseDownWidth = newWidth + deltaWidth;
                                if (snapXLines.Count > 0)
                                {
                                    if (snapXLines[0].Edge == EdgeEnum.Right)
                                    {
                                        deltaMouseDownWidth = snapXLines[0].Line - drawLoc.X;
                                    }
                                }
                                newX = drawLoc.X;
                                newWidth = deltaMouseDownWidth;
                                break;
                        }

                        int deltaMouseDownHeight = deltaHeight;
                        switch (selectedGripper.VPosition)
                        {
                            case buttonGripper.GripperPositionVerticalEnum.Top:
                                if (snapYLines.Count > 0)
                                {
                                    if (snapYLines[0].Edge == EdgeEnum.Top)
                                    {
                                        deltaMouseDownHeight = snapYLines[0].Line - drawLoc.Y;
                                    }
                                }
                                // The Top and Bottom branches apply the same rules as Left and
                                // Right, using Y and height.
                                newY = drawLoc.Y + deltaMouseDownHeight;
                                newHeight = drawSize.Height - deltaMouseDownHeight;
                                break;
                            case buttonGripper.GripperPositionVerticalEnum.Middle:
                                newY = drawLoc.Y;
                                newHeight = drawSize.Height;
                                break;
                            case buttonGripper.GripperPositionVerticalEnum.Bottom:
                                deltaMouseDownHeight = newHeight + deltaHeight;
                                if (snapYLines.Count > 0)
                                {
                                    if (snapYLines[0].Edge == EdgeEnum.Bottom)
                                    {
                                        deltaMouseDownHeight = snapYLines[0].Line - drawLoc.Y;
                                    }
                                }
                                newY = drawLoc.Y;
                                newHeight = deltaMouseDownHeight;
                                break;
                        }

                        drawLoc = new Point(newX, newY);
                        drawSize = new System.Drawing.Size(newWidth, newHeight);
                    }

                    // Draw the button with the new coordinates
                    using (Image img = ctrl.Resizer == null ? ctrl.Draw() : ctrl.Resizer.Draw())
                    {
                        // With a resizer, its larger image is drawn, and the rectangle is grown by
                        // the offset between the resizer bounds and the control bounds. For
                        // example, a control at (100, 50) sized 80×40 with a resizer at (95, 45)
                        // sized 90×50 is drawn at (drawLoc − 5) and 10 pixels larger each way.
                        if (ctrl.Resizer != null)
                        {
                            drawLoc.X = drawLoc.X - (ctrl.Location.X - ctrl.Resizer.Location.X);
                            drawLoc.Y = drawLoc.Y - (ctrl.Location.Y - ctrl.Resizer.Location.Y);
                            drawSize.Width = drawSize.Width - (ctrl.Size.Width - ctrl.Resizer.Size.Width);
                            drawSize.Height = drawSize.Height - (ctrl.Size.Height - ctrl.Resizer.Size.Height);
                        }
                        graph.DrawImage(img, new Rectangle(drawLoc, drawSize));
                    }
                }

                if (!Control.ModifierKeys.HasFlag(Keys.Alt))
                {
                    // Guide lines run across the full mode size returned by Size, not the possibly
                    // swapped or doubled canvas, so on a rotated or doubled canvas they do not
                    // reach every edge.
                    if (snapXLines != null)
                    {
                        foreach (EdgeLine line in snapXLines)
                        {
                            using (Pen pen = new Pen(Color.DarkGray))
                            {
                                graph.DrawLine(pen, new Point(line.Line, 0), new Point(line.Line, Size.Height));
                            }
                        }
                    }

                    if (snapYLines != null)
                    {
                        foreach (EdgeLine line in snapYLines)
                        {
                            using (Pen pen = new Pen(Color.DarkGray))
                            {
                                graph.DrawLine(pen, new Point(0, line.Line), new Point(Size.Width, line.Line));
                            }
                        }
                    }
                }


            }

            // The caller receives a new Bitmap on every call and is responsible for disposing it.
            return background;
        }
        
        /// <summary>
        /// Maps the icon setting's value to a matching enum pair and loads the first icon file
        /// whose name starts with ICO followed by that number. It returns null when no pair
        /// matches, and also when the number is 11 and no file is found. For any other number with
        /// no file, it throws.
        /// </summary>
        public Image getImageData(Config value)
        {
            // Compares each pair's value with the setting's value parsed as an int. When TryParse
            // fails it writes 0 into a, replacing the 255 initial value.
            enumPairType selectedIconProp = value.enumPairs.FirstOrDefault(x => { int a = 255; int.TryParse(value.value, out a); return x.value == a; });
            if (selectedIconProp != null)
            {
                string baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.GetFilesDirectoryPath(), "icons","PTSIcons");

                // Define the search pattern with wildcard for different number of figures
                string icoID = selectedIconProp.value.ToString();
                string[] files = new string[0];
                string pattern = "";
                // Tries zero-padding to 3, 4 and then 5 digits and stops at the first pattern with
                // any match. For example, id 7 tries ICO007*, ICO0007* and ICO00007*; PadLeft
                // never shortens, so id 12345 is searched unpadded.
                for (int numDigits = 3; numDigits <= 5; numDigits++)
                {
                    pattern = "ICO" + icoID.PadLeft(numDigits, '0') + "*";

                    // Use Directory.GetFiles to get files matching the pattern
                    files = Directory.GetFiles(baseDirectory, pattern);

                    // Break the loop if files are found
                    if (files.Length > 0)
                        break;
                }

                // Check if any files were found                
                if (files.Length > 0)
                {
                    // Load the first file found into a Bitmap
                    using (Image image = Image.FromFile(files[0]))
                    {
                        // The loaded image is copied into a new Bitmap and the original is
                        // disposed, so the file is not held open after returning.
                        return new Bitmap(image);
                    }
                }
                else
                {
                    // Check the number as string
                    int number = selectedIconProp.value;
                    string numberAsString = number.ToString();
                    if (numberAsString == "11")
                    {                        
                        // Icon number 11 with no file found is treated as "no icon" and returns
                        // null, not an error.
                        return null;
                    }
                    // Throw an exception if no files were found
                    throw new FileNotFoundException($"No files found in '{baseDirectory}' matching the pattern '{pattern}'.");                    
                }
            }
            else
            {
                return null; // when no value on Icon ID is selected - eg. 0 or 255 value - dont worry
            }
        }

        /// <summary>
        /// Prefers a .ttf file from the Fonts folder whose name contains fontName, loaded through a
        /// PrivateFontCollection using its first family. Otherwise it asks for an installed font by
        /// that name.
        /// </summary>
        public static Font GetFont(float size, string fontName)
        {
            string customFontFile = FindCustomFontFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.GetFilesDirectoryPath(), "Fonts"), fontName);

            if (!string.IsNullOrEmpty(customFontFile) && File.Exists(customFontFile))
            {
                // Load the custom font file
                var fontCollection = new System.Drawing.Text.PrivateFontCollection();
                fontCollection.AddFontFile(customFontFile);
                return new Font(fontCollection.Families[0], size);
            }

            // Use the standard Windows font if not found
            return new Font(fontName, size);
        }

        private static string FindCustomFontFile(string folderPath, string fontName)
        {
            DirectoryInfo directory = new DirectoryInfo(folderPath);
            // Matches the file name without extension, ignoring case, and takes the first hit in
            // the order GetFiles returns them. An empty fontName matches any .ttf, and a missing
            // folder makes GetFiles throw DirectoryNotFoundException.
            return directory.GetFiles("*.ttf")
                            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f.Name).ToLower().Contains(fontName.ToLower()))?.FullName;
        }

        /// <summary>
        /// Starts a drag. A press on a gripper of a selected button's resizer begins a resize
        /// limited to that gripper's edges. Any other press updates the selection and begins a move
        /// of all selected buttons with all four edges snappable. It also decides whether the
        /// screen itself becomes selected.
        /// </summary>
        public override void MouseDown(Point point)
        {
            bool redraw = false;

            // Converts the point from the coordinates the screen receives into screen-local
            // coordinates, which the controls and resizers are hit-tested in.
            Point refZero = new Point(point.X - Location.X, point.Y - Location.Y);
            foreach (editorControl ctrl in SelectedItems)
            {
                if (ctrl is editorButton && ctrl.Resizer != null)
                {
                    if (ctrl.Resizer.IsHit(refZero))
                    {
                        // Gripper hit-testing uses coordinates relative to the resizer's own
                        // top-left corner.
                        Point refButtZero = new Point(refZero.X - ctrl.Resizer.Location.X, refZero.Y - ctrl.Resizer.Location.Y);

                        buttonGripper selectedGripper = ctrl.Resizer.Grippers.FirstOrDefault(x => x.IsHit(refButtZero));
                        if (selectedGripper != null)
                        {
                            this.isResizing = true;
                            this.selectedGripper = selectedGripper;
                            this.moveStartPointer = point;

                            // A corner gripper makes two edges snappable and a side gripper makes
                            // one; a Middle position adds nothing on that axis.
                            this.snapEdges = new List<EdgeEnum>();
                            switch (selectedGripper.HPosition)
                            {
                                case buttonGripper.GripperPositionHorizontalEnum.Left:
                                    snapEdges.Add(EdgeEnum.Left);
                                    break;
                                case buttonGripper.GripperPositionHorizontalEnum.Right:
                                    snapEdges.Add(EdgeEnum.Right);
                                    break;
                            }
                            switch (selectedGripper.VPosition)
                            {
                                case buttonGripper.GripperPositionVerticalEnum.Top:
                                    snapEdges.Add(EdgeEnum.Top);
                                    break;
                                case buttonGripper.GripperPositionVerticalEnum.Bottom:
                                    snapEdges.Add(EdgeEnum.Bottom);
                                    break;
                            }
                        }
                    }
                }
            }

            if (!this.isResizing)
            {
                // Picks the first control under the point. Every other selected button is
                // deselected, so a plain click always leaves at most one button selected.
                editorControl buttonHit = Controls.FirstOrDefault(x => x.IsHit(refZero));
                foreach (editorControl ctrl in SelectedItems)
                {
                    if (ctrl != buttonHit)
                    {
                        if (ctrl is editorButton)
                        {
                            (ctrl as editorButton).IsSelected = false;
                            redraw = true;
                        }
                    }
                }
                if (buttonHit is editorButton)
                {
                    (buttonHit as editorButton).IsSelected = true;
                    redraw = true;
                }

                // A move starts only if something is selected after the click, so a click on empty
                // space with nothing selected starts no drag.
                if (SelectedItems.Count() > 0)
                {
                    this.isMoving = true;
                    moveStartPointer = point;
                    this.snapEdges = new List<EdgeEnum>();
                    this.snapEdges.Add(EdgeEnum.Left);
                    this.snapEdges.Add(EdgeEnum.Right);
                    this.snapEdges.Add(EdgeEnum.Top);
                    this.snapEdges.Add(EdgeEnum.Bottom);
                }
            }

            bool isScreenToBeSelected = false;
            // The screen is hit-tested with the unconverted point, while controls and resizers use
            // the screen-local point. The screen becomes selected only when the press lands on it
            // and on no control or resizer.
            if (IsHit(point))
            {
                isScreenToBeSelected = true;
                foreach (editorControl ctrl in Controls)
                {
                    if (ctrl.IsHit(refZero))
                    {
                        isScreenToBeSelected = false;
                        break;
                    }
                    if (ctrl.Resizer != null && ctrl.Resizer.IsHit(refZero))
                    {
                        isScreenToBeSelected = false;
                        break;
                    }
                }
            }

            this.IsSelected = isScreenToBeSelected;

            // Repaints only when button selection changed; the screen's own IsSelected change does
            // not trigger a repaint here.
            if (redraw) Refresh();
        }

        /// <summary>
        /// Ends a drag by repeating Draw's snap and resize arithmetic and writing the result into
        /// each selected control's Location and, when resizing, Size. It uses lastPointer from
        /// MouseMove, not the point passed in, so the result matches the last preview. It does not
        /// repaint.
        /// </summary>
        public override void MouseUp(Point point)
        {
            int deltaWidth = lastPointer.X - moveStartPointer.X;
            int deltaHeight = lastPointer.Y - moveStartPointer.Y;

            List<EdgeLine> snapXLines = new List<EdgeLine>();
            List<EdgeLine> snapYLines = new List<EdgeLine>();

            // Alt is checked again at release time, so holding Alt only while releasing commits an
            // unsnapped position.
            if (!Control.ModifierKeys.HasFlag(Keys.Alt))
            {
                List<EdgeLine> deltaXSnappableMovingLines = new List<EdgeLine>();
                foreach (EdgeLine item in GetXSnappableMovingLines())
                {
                    deltaXSnappableMovingLines.Add(new EdgeLine(item.Edge, item.Line + deltaWidth));
                }

                List<EdgeLine> deltaYSnappableMovingLines = new List<EdgeLine>();
                foreach (EdgeLine item in GetYSnappableMovingLines())
                {
                    deltaYSnappableMovingLines.Add(new EdgeLine(item.Edge, item.Line + deltaHeight));
                }

                snapXLines = GetSnapLines(deltaXSnappableMovingLines, GetXSnappableStaticLines()).ToList();
                snapYLines = GetSnapLines(deltaYSnappableMovingLines, GetYSnappableStaticLines()).ToList();
            }            

            foreach (editorControl ctrl in SelectedItems)
            {
                Point drawLoc = ctrl.Location;
                System.Drawing.Size drawSize = ctrl.Size;

                if (this.isMoving)
                {
                    drawLoc = new Point(drawLoc.X + deltaWidth, drawLoc.Y + deltaHeight);

                    if (snapXLines.Count > 0)
                    {
                        drawLoc.X = snapXLines[0].Edge == EdgeEnum.Left ? snapXLines[0].Line : snapXLines[0].Line - ctrl.Size.Width;
                    }
                    if (snapYLines.Count > 0)
                    {
                        drawLoc.Y = snapYLines[0].Edge == EdgeEnum.Top ? snapYLines[0].Line : snapYLines[0].Line - ctrl.Size.Height;
                    }
                    // During a move, only Location changes and each control keeps its size.
                    ctrl.Location = drawLoc;
                }
                else if (this.isResizing)
                {
                    int newX = drawLoc.X;
                    int newY = drawLoc.Y;
                    int newWidth = drawSize.Width;
                    int newHeight = drawSize.Height;

                    int deltaMouseDownWidth = deltaWidth;
                    switch (selectedGripper.HPosition)
                    {
                        case buttonGripper.GripperPositionHorizontalEnum.Left:
                            if (snapXLines.Count > 0)
                            {
                                if (snapXLines[0].Edge == EdgeEnum.Left)
                                {
                                    deltaMouseDownWidth = snapXLines[0].Line - drawLoc.X;
                                }
                            }
                            newX = drawLoc.X + deltaMouseDownWidth;
                            newWidth = drawSize.Width - deltaMouseDownWidth;
                            break;
                        case buttonGripper.GripperPositionHorizontalEnum.Middle:
                            newX = drawLoc.X;
                            newWidth = drawSize.Width;
                            break;
                        case buttonGripper.GripperPositionHorizontalEnum.Right:
                            deltaMouseDownWidth = newWidth + deltaWidth;
                            if (snapXLines.Count > 0)
                            {
                                if (snapXLines[0].Edge == EdgeEnum.Right)
                                {
                                    deltaMouseDownWidth = snapXLines[0].Line - drawLoc.X;
                                }
                            }
                            newX = drawLoc.X;
                            newWidth = deltaMouseDownWidth;
                            break;
                    }

                    int deltaMouseDownHeight = deltaHeight;
                    switch (selectedGripper.VPosition)
                    {
                        case buttonGripper.GripperPositionVerticalEnum.Top:
                            if (snapYLines.Count > 0)
                            {
                                if (snapYLines[0].Edge == EdgeEnum.Top)
                                {
                                    deltaMouseDownHeight = snapYLines[0].Line - drawLoc.Y;
                                }
                            }
                            newY = drawLoc.Y + deltaMouseDownHeight;
                            newHeight = drawSize.Height - deltaMouseDownHeight;
                            break;
                        case buttonGripper.GripperPositionVerticalEnum.Middle:
                            newY = drawLoc.Y;
                            newHeight = drawSize.Height;
                            break;
                        case buttonGripper.GripperPositionVerticalEnum.Bottom:
                            deltaMouseDownHeight = newHeight + deltaHeight;
                            if (snapYLines.Count > 0)
                            {
                                if (snapYLines[0].Edge == EdgeEnum.Bottom)
                                {
                                    deltaMouseDownHeight = snapYLines[0].Line - drawLoc.Y;
                                }
                            }
                            newY = drawLoc.Y;
                            newHeight = deltaMouseDownHeight;
                            break;
                    }

                    // Writes the computed X and width from the horizontal switch and the computed
                    // Y and height from the vertical switch together.
                    ctrl.Location = new Point(newX, newY);
                    ctrl.Size = new System.Drawing.Size(newWidth, newHeight);
                }
            }

            // Clearing both flags ends the drag; later MouseMove calls stop repainting, and Draw
            // shows the selection at its committed place.
            this.isResizing = false;  // Disable resizing after draw
            this.isMoving = false;
        }

        /// <summary>
        /// Drag state shared by the mouse handlers and Draw. MouseDown sets isMoving or isResizing
        /// along with moveStartPointer and snapEdges, MouseMove updates lastPointer, and MouseUp
        /// clears the flags.
        /// </summary>
        private bool isMoving = false;
        private Point moveStartPointer = new Point();
        private Point lastPointer = new Point();
        private bool isResizing = false;
        /// <summary>
        /// Edges of the selection allowed to snap. It stays null until the first drag starts, and
        /// the moving-line getters treat null as no edges.
        /// </summary>
        private List<EdgeEnum> snapEdges;
        /// <summary>
        /// Set only when a resize starts, and read only inside the isResizing branches of Draw and
        /// MouseUp.
        /// </summary>
        private buttonGripper selectedGripper = null;

        /// <summary>
        /// Records the point for Draw and MouseUp and repaints only while a drag is in progress. It
        /// always forwards the point, converted to screen-local coordinates, to every control.
        /// </summary>
        public override void MouseMove(Point point)
        {
            lastPointer = point;

            if (isMoving || isResizing)
            {
                Refresh();
            }

            Point refZero = new Point(point.X - Location.X, point.Y - Location.Y);
            foreach (editorControl ctrl in Controls)
            {
                ctrl.MouseMove(refZero);
            }
        }

        /// <summary>
        /// For each moving edge, finds the first static coordinate within ±5 pixels, inclusive, in
        /// list order, and emits that edge at the static coordinate. Each moving edge yields at
        /// most one line. For example, a Left edge at 13 against statics [10, 40] snaps to 10,
        /// while one at 16 snaps to nothing.
        /// </summary>
        IEnumerable<EdgeLine> GetSnapLines(IEnumerable<EdgeLine> snappableMovingEdges, IEnumerable<int> snappableStaticEdges)
        {
            List<EdgeLine> snapLines = new List<EdgeLine>();
            // ElementAt and Count are called on IEnumerable parameters inside the loops. The
            // callers pass Lists, so these calls index into the list.
            for (int i = 0; i < snappableMovingEdges.Count(); i++)
            {
                for (int j = 0; j < snappableStaticEdges.Count(); j++)
                {
                    if (snappableMovingEdges.ElementAt(i).Line >= snappableStaticEdges.ElementAt(j) - 5)
                    {
                        if (snappableMovingEdges.ElementAt(i).Line <= snappableStaticEdges.ElementAt(j) + 5)
                        {
                            snapLines.Add(new EdgeLine(snappableMovingEdges.ElementAt(i).Edge, snappableStaticEdges.ElementAt(j)));
                            break;
                        }
                    }
                }
            }
            return snapLines;
        }

        /// <summary>
        /// Fixed line at 10 first, then the left and right edges of each unselected control.
        /// Because GetSnapLines takes the first match in order, the line at 10 wins over any
        /// control edge that is also within range.
        /// </summary>
        IEnumerable<int> GetXSnappableStaticLines()
        {
            List<int> xEdges = new List<int>();
            xEdges.Add(10);
            foreach (editorControl ctrl in Controls)
            {
                if (!SelectedItems.Contains(ctrl))
                {
                    xEdges.Add(ctrl.Location.X);
                    xEdges.Add(ctrl.Location.X + ctrl.Size.Width);
                }
            }
            return xEdges;
        }

        /// <summary>
        /// Same as the X version, using each unselected control's top and bottom edges after the
        /// fixed line at 10.
        /// </summary>
        IEnumerable<int> GetYSnappableStaticLines()
        {
            List<int> yEdges = new List<int>();
            yEdges.Add(10);
            foreach (editorControl ctrl in Controls)
            {
                if (!SelectedItems.Contains(ctrl))
                {
                    yEdges.Add(ctrl.Location.Y);
                    yEdges.Add(ctrl.Location.Y + ctrl.Size.Height);
                }
            }
            return yEdges;
        }

        /// <summary>
        /// Treats the whole selection as one box: the left edge is the smallest X and the right
        /// edge is the largest X + Width among selected controls. With nothing selected, the
        /// sentinel int.MaxValue or int.MinValue is returned as the edge.
        /// </summary>
        IEnumerable<EdgeLine> GetXSnappableMovingLines()
        {
            List<EdgeLine> xEdges = new List<EdgeLine>();
            if (this.snapEdges?.Contains(EdgeEnum.Left) == true)
            {
                int findItem = int.MaxValue;
                foreach (editorControl ctrl in SelectedItems)
                {
                    if (ctrl.Location.X < findItem)
                    {
                        findItem = ctrl.Location.X;
                    }
                }
                xEdges.Add(new EdgeLine(EdgeEnum.Left, findItem));
            }
            if (this.snapEdges?.Contains(EdgeEnum.Right) == true)
            {
                int findItem = int.MinValue;
                foreach (editorControl ctrl in SelectedItems)
                {
                    if (ctrl.Location.X + ctrl.Size.Width > findItem)
                    {
                        findItem = ctrl.Location.X + ctrl.Size.Width;
                    }
                }
                xEdges.Add(new EdgeLine(EdgeEnum.Right, findItem));
            }
            return xEdges;
        }

        /// <summary>
        /// Same as the X version for the top edge (smallest Y) and the bottom edge (largest Y +
        /// Height) of the selection, using the same sentinels when nothing is selected.
        /// </summary>
        IEnumerable<EdgeLine> GetYSnappableMovingLines()
        {
            List<EdgeLine> yEdges = new List<EdgeLine>();
            if (this.snapEdges?.Contains(EdgeEnum.Top) == true)
            {
                int findItem = int.MaxValue;
                foreach (editorControl ctrl in SelectedItems)
                {
                    if (ctrl.Location.Y < findItem)
                    {
                        findItem = ctrl.Location.Y;
                    }
                }
                yEdges.Add(new EdgeLine(EdgeEnum.Top, findItem));
            }
            if (this.snapEdges?.Contains(EdgeEnum.Bottom) == true)
            {
                int findItem = int.MinValue;
                foreach (editorControl ctrl in SelectedItems)
                {
                    if (ctrl.Location.Y + ctrl.Size.Height > findItem)
                    {
                        findItem = ctrl.Location.Y + ctrl.Size.Height;
                    }
                }
                yEdges.Add(new EdgeLine(EdgeEnum.Bottom, findItem));
            }
            return yEdges;
        }
    }
}
