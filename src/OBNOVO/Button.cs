/*
 * Implements an editor button whose position, size, colours, gradient, corner radius and frame
 * thickness are stored as strings in its Module's Settings, found by numeric ID, so each property
 * read parses the stored text again and each write stores text back. Draw renders a
 * gradient-filled rounded rectangle, with an optional inset frame, into a new bitmap. Selecting
 * the button creates a buttonResizer that wraps it in a 5-pixel border with eight buttonGripper
 * handles, and the button forwards mouse move, down and up to that resizer while it exists. The
 * resizer turns screen points into its own local coordinates before passing them to each gripper,
 * and each gripper sets the resize cursor that matches its position.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    public class editorButton : editorControl
    {
        //A Button has a position.
        public override Point Location
        {
            get
            {
                // Left and top are stored under setting IDs 18 and 19 and parsed on every read, so
                // a change to those settings moves the button at once without any other update.
                int left = Convert.ToInt32(Module.Settings.SingleOrDefault(x => x.ID == 18).value);
                int top = Convert.ToInt32(Module.Settings.SingleOrDefault(x => x.ID == 19).value);

                return new Point(left, top);
            }
            set
            {
                // Comparing with the stored value first means an unchanged assignment leaves the
                // settings strings untouched.
                if (Location != value)
                {
                    Module.Settings.SingleOrDefault(x => x.ID == 18).value = value.X.ToString();
                    Module.Settings.SingleOrDefault(x => x.ID == 19).value = value.Y.ToString();
                }
            }
        }

        //A Button has a size.
        public override Size Size
        {
            get
            {
                // Width and height come from settings 20 and 21; Draw, IsHit and the resizer's
                // frame all read them through this property.
                int width = Convert.ToInt32(Module.Settings.SingleOrDefault(x => x.ID == 20).value);
                int height = Convert.ToInt32(Module.Settings.SingleOrDefault(x => x.ID == 21).value);

                return new Size(width, height);
            }
            set
            {
                if (Size != value)
                {
                    Module.Settings.SingleOrDefault(x => x.ID == 20).value = value.Width.ToString();
                    Module.Settings.SingleOrDefault(x => x.ID == 21).value = value.Height.ToString();
                }
            }
        }

        //A Button has a gradient background.
        public Brush Background
        {
            get
            {
                // The fill runs from the colour in setting 1 to that colour shifted by
                // GradientDifference; for example RGB(100,150,250) with a difference of 20 grades
                // to RGB(120,170,255), with the blue channel clamped by Grade.
                Color defaultColour = ((ColourType)Module.Settings.SingleOrDefault(x => x.ID == 1).valueObject).Colour;
                Color highlightedColour = defaultColour.Grade(GradientDifference);

                // Both gradient points share the horizontal centre, so the blend is vertical: the
                // top edge gets the stored colour and the bottom edge gets the graded one.
                return new System.Drawing.Drawing2D.LinearGradientBrush(new Point(this.Size.Width / 2, 0), new Point(this.Size.Width / 2, this.Size.Height), defaultColour, highlightedColour);
            }
        }

        //A Button has a frame.
        public Pen ButtonFrame
        {
            get
            {
                //Transparent frame if nothing follows the rules set in this area.
                Config Colour = Module.Settings.SingleOrDefault(x => x.ID == 9);
                Config Thickness = Module.Settings.SingleOrDefault(x => x.ID == 16);

                // If the colour or thickness setting is missing, a zero-width pen is returned
                // instead of reading further.
                if (Colour == null || Colour.valueObject == null || Thickness == null)
                {
                    return new Pen(Color.Black, 0);
                }

                Color frameColour = ((ColourType)Colour.valueObject).Colour;

                int frameThickness = 0;
                // An unparsable thickness leaves frameThickness at 0, so it falls into the
                // transparent case below.
                int.TryParse(Thickness.value, out frameThickness);

                if (frameThickness <= 0)
                {
                    return new Pen(Color.Transparent, 0);
                }

                Point frameStart = new Point(this.Size.Width / 2, 0);
                Point frameEnd = new Point(this.Size.Width / 2, this.Size.Height);
                // The brush blends frameColour into the same colour, so the frame comes out as one
                // solid colour even though a gradient brush is used.
                LinearGradientBrush gradientBrush = new LinearGradientBrush(frameStart, frameEnd, frameColour, frameColour);

                return new Pen(gradientBrush, frameThickness);
            }
        }

        //A Button has text.
        public string Text
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Parsed as sbyte, so the stored value must lie in -128 to 127; a negative value darkens
        /// the bottom of the fill and a positive one lightens it.
        /// </summary>
        public int GradientDifference { get { return sbyte.Parse(Module.Settings.SingleOrDefault(x => x.ID == 2).value); } }

        /// <summary>
        /// Parsed as byte, so the radius is 0 to 255; a radius of 0 makes RoundedRect produce plain
        /// square corners.
        /// </summary>
        public int CornerRadius { get { return byte.Parse(Module.Settings.SingleOrDefault(x => x.ID == 17).value); } }

        //A Button has a selected state.
        public override bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    // Selecting builds a fresh resizer around this button and deselecting drops
                    // it, so the mouse handlers below reach grippers only while the button is
                    // selected; the event is raised only on a real change.
                    Resizer = _IsSelected ? new buttonResizer(this) : null;
                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        //A Button has following events...

        //The selection state has changed.
        public override event EventHandler SelectionChanged;

        //A Button has a constructor...
        public editorButton(Module button)
        {
            // Every settings-backed property reads through this Module, so it must be set before
            // any of those properties is used.
            this.Module = button;
        }

        //A Button can draw it's self as an image.
        public override Image Draw()
        {
            // The bitmap is drawn in the button's own coordinates starting at 0,0, and the caller
            // places it; the resizer draws it at offset 5,5.
            Image image = new Bitmap(this.Size.Width, this.Size.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.FillRoundedRectangle(this.Background, new Rectangle(0, 0, this.Size.Width, this.Size.Height), this.CornerRadius);

                // Thickness is read directly because ButtonFrame still returns a pen when no frame
                // should appear; the frame is stroked only when the parsed thickness is positive.
                int frameThickness = this.GetFrameThickness();
                if (frameThickness > 0)
                {
                    // Determine the inset so the stroke hugs the rectangle instead of covering the fill.
                    int inset = (int)Math.Ceiling(frameThickness / 2.0d);
                    // A pen strokes centred on its path, so the rectangle is pulled in by half the
                    // thickness rounded up: thickness 3 gives inset 2, so a 100x40 button gets a
                    // frame rectangle at 2,2 sized 96x36.
                    Rectangle frameRectangle = new Rectangle(inset, inset, Math.Max(0, this.Size.Width - (inset * 2)), Math.Max(0, this.Size.Height - (inset * 2)));

                    if (frameRectangle.Width > 0 && frameRectangle.Height > 0)
                    {
                        // The corner radius shrinks by the same inset so the frame follows the
                        // curve of the fill: radius 10 with inset 2 gives 8, and a radius smaller
                        // than the inset gives square frame corners.
                        int cornerRadiusLeft = Math.Max(0, this.CornerRadius - inset);
                        graphics.DrawRoundedRectangle(this.ButtonFrame, frameRectangle, cornerRadiusLeft);
                    }
                }
            }

            return image;
        }

        private int GetFrameThickness()
        {
            Config thicknessConfig = Module.Settings.SingleOrDefault(x => x.ID == 16);
            int parsedThickness;

            if (thicknessConfig != null && int.TryParse(thicknessConfig.value, out parsedThickness))
            {
                return parsedThickness;
            }

            return 0;
        }

        public override bool IsHit(Point point)
        {
            // Both bounds are inclusive, so a point exactly at Location.X + Width still counts as
            // a hit; the test works in the same screen coordinates as Location.
            if (point.X < Location.X || point.Y < Location.Y)
            {
                return false;
            }
            else if (point.X > Location.X + Size.Width || point.Y > Location.Y + Size.Height)
            {
                return false;
            }

            return true;
        }

        public override void MouseMove(Point point)
        {
            // The move cursor appears only over a selected button; a gripper's cursor is set
            // later, during the resizer call, so it takes precedence where both match.
            if (IsHit(point) && IsSelected)
            {
                Cursor.Current = Cursors.SizeAll;
            }

            if (Resizer != null)
                Resizer.MouseMove(point);
        }
        public override void MouseDown(Point point)
        {
            if (Resizer != null)
                Resizer.MouseDown(point);
        }
        public override void MouseUp(Point point)
        {
            if (Resizer != null)
                Resizer.MouseUp(point);
        }
    }


    //Resizer
    public class buttonResizer
    {
        editorControl _Control;
        public buttonGripper[] Grippers;
        /// <summary>
        /// The resizer reaches 5 pixels beyond each side of the control and follows it on every
        /// read: a control at 50,30 sized 100x40 gives a resizer at 45,25 sized 110x50.
        /// </summary>
        public Point Location { get { return new Point(this._Control.Location.X - 5, this._Control.Location.Y - 5); } }
        public Size Size { get { return new Size(this._Control.Size.Width + 10, this._Control.Size.Height + 10); } }
        public bool ShowGrippers { get; set; }
        public buttonGripper SelectedGripper { get; private set; }

        public buttonResizer(editorControl control)
        {
            this._Control = control;
            // The 3x3 loop skips the centre cell to make eight handles, filled column by column
            // (left top, middle, bottom, then middle top and bottom, then right); x and y are cast
            // to the enums, whose members are 0, 1 and 2 in declaration order.
            this.Grippers = new buttonGripper[8];
            int iter = 0;
            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    if (y == 1 && x == 1)
                        continue;

                    this.Grippers[iter++] = new buttonGripper(this, new Size(5, 5), (buttonGripper.GripperPositionHorizontalEnum)x, (buttonGripper.GripperPositionVerticalEnum)y);
                }
            }
        }

        public Image Draw()
        {
            Image image = new Bitmap(this.Size.Width, this.Size.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                // Three fills draw a white margin, a one-pixel black outline two pixels in, and
                // white inside it; the control image drawn last covers the centre from 5,5.
                graphics.FillRectangle(Brushes.White, new Rectangle(0, 0, this.Size.Width, this.Size.Height));
                graphics.FillRectangle(Brushes.Black, new Rectangle(2, 2, this.Size.Width - 4, this.Size.Height - 4));
                graphics.FillRectangle(Brushes.White, new Rectangle(3, 3, this.Size.Width - 6, this.Size.Height - 6));
            }

            // Grippers are painted at their local positions only while ShowGrippers is on, which
            // MouseMove sets while the pointer is over the border band or the control.
            if (this.ShowGrippers)
            {
                for (int i = 0; i < this.Grippers.Length; i++)
                {
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        graphics.DrawImage(this.Grippers[i].Draw(), this.Grippers[i].Location.X, this.Grippers[i].Location.Y);
                    }
                }
            }
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.DrawImage(this._Control.Draw(), 5, 5);
            }

            return image;
        }

        public bool IsHit(Point point)
        {
            if (point.X < this.Location.X || point.Y < this.Location.Y)
            {
                return false;
            }
            else if (point.X > this.Location.X + this.Size.Width || point.Y > this.Location.Y + this.Size.Height)
            {
                return false;
            }

            // Points on the control itself are excluded, so this is true only on the 5-pixel
            // border band; MouseMove therefore also checks the control's own hit test.
            if (this._Control.IsHit(point))
            {
                return false;
            }
            return true;
        }

        public void MouseMove(Point point)
        {
            bool redraw = false;

            bool hit = IsHit(point) || this._Control.IsHit(point);
            // A redraw is requested only when gripper visibility flips, not on every move.
            if (hit != this.ShowGrippers)
            {
                this.ShowGrippers = hit;
                redraw = true;
            }

            // Grippers work in the resizer's local space: with the resizer at 45,25, the screen
            // point 50,30 becomes 5,5.
            Point localPoint = new Point(point.X - Location.X, point.Y - Location.Y);

            for (int i = 0; i < Grippers.Length; i++)
                Grippers[i].MouseMove(localPoint);

            if (redraw)
                this._Control.Refresh();
        }
        public void MouseDown(Point point)
        {
            Point localPoint = new Point(point.X - Location.X, point.Y - Location.Y);

            for (int i = 0; i < Grippers.Length; i++)
                Grippers[i].MouseDown(localPoint);

            // The first gripper in array order that contains the point becomes SelectedGripper; if
            // none does, the previous value stays until MouseUp clears it.
            for (int i = 0; i < Grippers.Length; i++)
                if (Grippers[i].IsHit(localPoint))
                {
                    this.SelectedGripper = Grippers[i];
                    break;
                }
        }
        public void MouseUp(Point point)
        {
            Point localPoint = new Point(point.X - Location.X, point.Y - Location.Y);

            for (int i = 0; i < Grippers.Length; i++)
                Grippers[i].MouseUp(localPoint);

            // Cleared on every release, wherever the pointer is.
            this.SelectedGripper = null;
        }
    }

    //Resizer gripper
    public class buttonGripper
    {
        public buttonResizer Parent { get; set; }
        public GripperPositionHorizontalEnum HPosition { get; set; }
        public GripperPositionVerticalEnum VPosition { get; set; }
        public Point Location
        {
            get
            {
                // Positions are local to the parent resizer: Left or Top is 0, Right or Bottom is
                // the parent size minus the gripper size, and Middle centres it; for a 110x50
                // resizer and a 5x5 gripper, Middle gives x 52 and y 22, Right gives x 105 and
                // Bottom gives y 45.
                int hMiddle = (Parent.Size.Width - this.Size.Width) / 2;
                int vMiddle = (Parent.Size.Height - this.Size.Height) / 2;

                int x = 0;
                int y = 0;
                switch (HPosition)
                {
                    case GripperPositionHorizontalEnum.Left:
                        x = 0;
                        break;
                    case GripperPositionHorizontalEnum.Middle:
                        x = hMiddle;
                        break;
                    case GripperPositionHorizontalEnum.Right:
                        x = Parent.Size.Width - this.Size.Width;
                        break;
                }

                switch (this.VPosition)
                {
                    case GripperPositionVerticalEnum.Top:
                        y = 0;
                        break;
                    case GripperPositionVerticalEnum.Middle:
                        y = vMiddle;
                        break;
                    case GripperPositionVerticalEnum.Bottom:
                        y = Parent.Size.Height - this.Size.Height;
                        break;
                }

                return new Point(x, y);
            }
        }
        public Size Size { get; set; }

        public buttonGripper(buttonResizer parent, Size Size, GripperPositionHorizontalEnum hpos, GripperPositionVerticalEnum vpos)
        {
            this.Parent = parent;
            this.HPosition = hpos;
            this.VPosition = vpos;
            this.Size = Size;
        }

        public bool IsHit(Point point)
        {
            // Bounds are inclusive, so a 5x5 gripper at 0,0 accepts points from 0 to 5 on both
            // axes.
            if (point.X < this.Location.X || point.Y < this.Location.Y)
            {
                return false;
            }
            else if (point.X > this.Location.X + this.Size.Width || point.Y > this.Location.Y + this.Size.Height)
            {
                return false;
            }

            return true;
        }

        public Image Draw()
        {
            // A black square with a white interior one pixel in; for the 5x5 gripper this leaves a
            // 3x3 white centre.
            Image image = new Bitmap(this.Size.Width, this.Size.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.FillRectangle(Brushes.Black, new Rectangle(0, 0, this.Size.Width, this.Size.Height));
                graphics.FillRectangle(Brushes.White, new Rectangle(1, 1, this.Size.Width - 2, this.Size.Height - 2));
            }

            return image;
        }

        public void MouseMove(Point point)
        {
            // The cursor follows the handle's direction: corners get diagonal cursors, and the
            // left and right middles get horizontal ones.
            if (IsHit(point))
            {
                switch (this.HPosition)
                {
                    case GripperPositionHorizontalEnum.Left:
                        switch (this.VPosition)
                        {
                            case GripperPositionVerticalEnum.Top:
                                Cursor.Current = Cursors.SizeNWSE;
                                break;
                            case GripperPositionVerticalEnum.Middle:
                                Cursor.Current = Cursors.SizeWE;
                                break;
                            case GripperPositionVerticalEnum.Bottom:
                                Cursor.Current = Cursors.SizeNESW;
                                break;
                        }
                        break;

                    case GripperPositionHorizontalEnum.Right:

                        switch (this.VPosition)
                        {
                            case GripperPositionVerticalEnum.Top:
                                Cursor.Current = Cursors.SizeNESW;
                                break;
                            case GripperPositionVerticalEnum.Middle:
                                Cursor.Current = Cursors.SizeWE;
                                break;
                            case GripperPositionVerticalEnum.Bottom:
                                Cursor.Current = Cursors.SizeNWSE;
                                break;
                        }
                        break;

                    case GripperPositionHorizontalEnum.Middle:

                        // The middle column holds only Top and Bottom handles, because the centre
                        // cell is never created, so both get a vertical cursor.
                        switch (this.VPosition)
                        {
                            case GripperPositionVerticalEnum.Top:
                            case GripperPositionVerticalEnum.Bottom:
                                Cursor.Current = Cursors.SizeNS;
                                break;
                        }
                        break;
                }
            }
        }
        public void MouseDown(Point point)
        {

        }
        public void MouseUp(Point point)
        {

        }

        /// <summary>
        /// Member order matters, because the resizer constructor casts the loop indices 0 to 2 into
        /// these enums.
        /// </summary>
        public enum GripperPositionHorizontalEnum
        {
            Left, Middle, Right
        };
        public enum GripperPositionVerticalEnum
        {
            Top, Middle, Bottom
        };
    }
}
