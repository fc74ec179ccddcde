/*
 * Binds a WinForms PictureBox to an editorScreen built from a module and forwards the box's mouse
 * events to that screen. It repaints the box whenever a setting changes on the screen module or on
 * any of its controls' modules. Each paint fills a white background and centres the screen on the
 * first pass. In handheld mode it then draws a device frame, and finally draws the screen image
 * scaled by Zoom. The frame is an outline path with cut corners plus nested rectangles, with all
 * sizes scaled from fixed unit values by the same zoom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBNOVO
{
    public class editorViewer : editorControl
    {
        /// <summary>
        /// The constructor sets this with the viewer as its Parent, so a base Refresh called on the
        /// screen ends in this viewer's Refresh.
        /// </summary>
        public editorScreen Screen;
        private PictureBox _PictureBox;
        /// <summary>
        /// This is the scale factor for the drawn screen image and for every frame measurement; 1
        /// draws at native size.
        /// </summary>
        public decimal Zoom { get; set; }

        public editorViewer(PictureBox picBox, Module Screen)
        {
            _PictureBox = picBox;

            var scr = new editorScreen(Screen);
            scr.Parent = this;
            this.Screen = scr;

            Zoom = 1;
            // (-1, -1) marks the screen as not yet placed. The first Paint replaces it with a
            // centred position once the box size is known.
            this.Screen.Location = new Point(-1, -1);

            _PictureBox.Paint += _PictureBox_Paint;
            _PictureBox.MouseDown += _PictureBox_MouseDown;
            _PictureBox.MouseUp += _PictureBox_MouseUp;
            _PictureBox.MouseMove += _PictureBox_MouseMove;

            // Hooks the screen module's settings here and, below, the settings of each child
            // control whose Module is not null, so a change to any of them repaints the box.
            foreach(var s in Screen.Settings)
            {
                s.valueChanged += settingValueChanged;
            }
            foreach(var c in scr.Controls)
            {
                if(c.Module!=null)
                foreach (var s2 in c.Module.Settings)
                    {
                        s2.valueChanged += settingValueChanged;
                    }
            }
        }

        /// <summary>
        /// Which setting changed is ignored; every change repaints the whole box.
        /// </summary>
        private void settingValueChanged(object sender, Config e)
        {
            Refresh();
        }

        private void _PictureBox_Paint(object sender, PaintEventArgs e)
        {
            PictureBox sdr = sender as PictureBox;
            Rectangle rect = new Rectangle(sdr.Location.X,sdr.Location.Y,sdr.Size.Width,sdr.Size.Height); 
            e.Graphics.FillRectangle(Brushes.White, rect);
            // Centring happens only while both coordinates are still -1, and it uses the unscaled
            // screen size. Example: an 800x600 box and a 320x240 screen give (240, 180).
            if(Screen.Location.X == -1)
            {
                if(Screen.Location.Y == -1)
                {
                    Screen.Location = new Point((sdr.Width-Screen.Size.Width)/2, (sdr.Height-Screen.Size.Height)/2); 
                }
            }

            // Handheld mode gets a device frame drawn around the screen
            Module rootModule = OBNOVO.Module.AncestorWhere(Screen.Module, x => x.ParentModule == null);
            if (rootModule != null && rootModule.moduleModeNum == 2)
            {
                // The frame is drawn before the screen image, so the image lands on top of the
                // frame's body fill.
                DrawTSC43Frame(e.Graphics, Screen.Location, Screen.Size, Zoom);
            }

            Image img = Screen.Draw();
            // Both dimensions are truncated to int: at Zoom 1.5 a 320x240 image becomes 480x360,
            // and at Zoom 0.33 a 100-pixel side becomes 33.
            Image resized = screenEditorExtensions.Resize(img, (int)(img.Width * Zoom), (int)(img.Height * Zoom));

            e.Graphics.DrawImage(resized, Screen.Location.X, Screen.Location.Y); 
            // The reference check covers Resize returning the original image, so img is disposed
            // exactly once.
            if (!ReferenceEquals(resized, img))
                resized.Dispose();
            img.Dispose();
        }
        
        /// <summary>
        /// screenLocation is already in box pixels, while every other measurement is a fixed unit
        /// value passed through Scale. The frame reaches out on the left, right and top by small
        /// margins and far below the screen to hold the digit panel.
        /// </summary>
        private void DrawTSC43Frame(Graphics g, Point screenLocation, Size screenSize, decimal zoom)
        {
            // Draw a device-like frame around the screen area
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            
            int screenWidth = (int)(screenSize.Width * zoom);
            int screenHeight = (int)(screenSize.Height * zoom);
            int screenX = screenLocation.X;
            int screenY = screenLocation.Y;
            
            // Scale factors based on zoom
            double scale = (double)zoom;
            // Scale rounds and then clamps to at least 1 pixel. At zoom 0.5, Scale(3) gives 2 (1.5
            // rounds to even) and Scale(1) rounds 0.5 to 0, which is then raised to 1.
            int Scale(int value) => Math.Max(1, (int)Math.Round(value * scale));
            float penWidth = Math.Max(1f, (float)(1.2 * scale));
            
            // Frame margins around the screen
            int leftMargin = Scale(40);
            int rightMargin = Scale(40);
            int topMargin = Scale(34);
            // At zoom 1 with a 320x240 screen the frame is 320+40+40 = 400 wide and 240+34+110 =
            // 384 tall.
            int bottomMargin = Scale(110);
            
            int frameX = screenX - leftMargin;
            int frameY = screenY - topMargin;
            int frameWidth = screenWidth + leftMargin + rightMargin;
            int frameHeight = screenHeight + topMargin + bottomMargin;
            
            // Device body
            using (var path = CreateTSC43OuterPath(frameX, frameY, frameWidth, frameHeight, zoom))
            using (var bodyBrush = new SolidBrush(Color.FromArgb(240, 240, 240)))
            using (var outlinePen = new Pen(Color.FromArgb(100, 100, 100), penWidth))
            {
                g.FillPath(bodyBrush, path);
                g.DrawPath(outlinePen, path);
            }
            
            // Inner border rectangle
            int innerInset = Scale(10);
            // Two concentric rectangles, inset 10 and then 14 units from the frame edge, draw the
            // inner border. The second uses a thinner, lighter pen.
            using (var innerBorderPen = new Pen(Color.FromArgb(130, 130, 130), penWidth))
            {
                g.DrawRectangle(innerBorderPen, 
                    frameX + innerInset, frameY + innerInset,
                    frameWidth - innerInset * 2, frameHeight - innerInset * 2);
            }
            
            // Second, thinner inner border
            int innerInset2 = Scale(14);
            float thinPenWidth = Math.Max(1f, (float)(0.8 * scale));
            using (var innerBorderPen2 = new Pen(Color.FromArgb(160, 160, 160), thinPenWidth))
            {
                g.DrawRectangle(innerBorderPen2, 
                    frameX + innerInset2, frameY + innerInset2,
                    frameWidth - innerInset2 * 2, frameHeight - innerInset2 * 2);
            }
            
            // Border directly around the screen
            int screenBorder = Scale(3);
            using (var screenPen = new Pen(Color.FromArgb(80, 80, 80), penWidth))
            {
                // This border sits 3 units outside the scaled screen rectangle on every side.
                g.DrawRectangle(screenPen, 
                    screenX - screenBorder, screenY - screenBorder, 
                    screenWidth + screenBorder * 2, screenHeight + screenBorder * 2);
            }
            
            // Panel below the screen for the digit displays
            int panelMargin = Scale(22);
            int panelGap = Scale(16);
            int panelX = frameX + panelMargin;
            // The panel starts 16 units below the screen and is 60 tall, so at zoom 1 it ends 76
            // units below the screen, inside the 110-unit bottom margin.
            int panelY = screenY + screenHeight + panelGap;
            int panelWidth = frameWidth - panelMargin * 2;
            int panelHeight = Scale(60);
            using (var panelPen = new Pen(Color.FromArgb(120, 120, 120), penWidth))
            {
                g.DrawRectangle(panelPen, panelX, panelY, panelWidth, panelHeight);
            }
            
            int panelInset = Scale(4);
            using (var panelInnerPen = new Pen(Color.FromArgb(155, 155, 155), thinPenWidth))
            {
                g.DrawRectangle(panelInnerPen, 
                    panelX + panelInset, panelY + panelInset, 
                    panelWidth - panelInset * 2, panelHeight - panelInset * 2);
            }
            
            // Seven segment digit displays inside the panel
            int numDigits = 5;
            int digitPadding = Scale(8);
            int digitsStartX = panelX + panelInset + digitPadding;
            int digitsAreaWidth = panelWidth - panelInset * 2 - digitPadding * 2;
            int digitSpacing = Scale(6);
            // Five equal squares share the panel width left after the inset, padding and gaps, and
            // integer division drops any remainder. Example at zoom 1 with a 400-wide frame: the
            // panel is 356, the digit area is 356-8-16 = 332, and each digit is (332-24)/5 = 61.
            int digitWidth = (digitsAreaWidth - digitSpacing * (numDigits - 1)) / numDigits;
            // Each cell is a square of side digitWidth, centred vertically within the panel's
            // inner height (panelHeight minus both insets).
            int digitsY = panelY + panelInset + (panelHeight - panelInset * 2 - digitWidth) / 2;
            
            using (var digitPen = new Pen(Color.FromArgb(130, 130, 130), penWidth))
            {
                for (int i = 0; i < numDigits; i++)
                {
                    int digitX = digitsStartX + i * (digitWidth + digitSpacing);
                    g.DrawRectangle(digitPen, digitX, digitsY, digitWidth, digitWidth);
                }
            }
        }
        
        /// <summary>
        /// Traces the outline clockwise from the top edge, cutting each corner diagonally by
        /// cornerRadius rather than rounding it. On the left and right sides the outline steps
        /// outward by sideIndent around the vertical middle, and the bump tapers 4 units at each
        /// end.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath CreateTSC43OuterPath(int x, int y, int width, int height, decimal zoom)
        {
            // Device shape with cut corners and side indents
            double scale = (double)zoom;
            int Scale(int value) => Math.Max(1, (int)Math.Round(value * scale));
            
            int cornerRadius = Scale(12);
            int sideIndent = Scale(6);        // How much the sides indent
            int centerIndentSize = Scale(22);
            
            int right = x + width;
            int bottom = y + height;
            // This is the integer midpoint of the frame height. At zoom 1 the side bump spans
            // centerY-11 to centerY+11, since centerIndentSize is 22.
            int centerY = y + height / 2;
            
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            
            // Start from top-left corner, move clockwise
            // Top edge (with cut corners)
            path.AddLine(x + cornerRadius, y, right - cornerRadius, y);
            path.AddLine(right - cornerRadius, y, right, y + cornerRadius);
            
            // Right edge - with center indent
            path.AddLine(right, y + cornerRadius, right, centerY - centerIndentSize / 2);
            path.AddLine(right, centerY - centerIndentSize / 2, right + sideIndent, centerY - centerIndentSize / 2 + Scale(4));
            path.AddLine(right + sideIndent, centerY - centerIndentSize / 2 + Scale(4), right + sideIndent, centerY + centerIndentSize / 2 - Scale(4));
            path.AddLine(right + sideIndent, centerY + centerIndentSize / 2 - Scale(4), right, centerY + centerIndentSize / 2);
            path.AddLine(right, centerY + centerIndentSize / 2, right, bottom - cornerRadius);
            
            // Bottom edge (with cut corners)
            path.AddLine(right, bottom - cornerRadius, right - cornerRadius, bottom);
            path.AddLine(right - cornerRadius, bottom, x + cornerRadius, bottom);
            path.AddLine(x + cornerRadius, bottom, x, bottom - cornerRadius);
            
            // Left edge - with center indent
            path.AddLine(x, bottom - cornerRadius, x, centerY + centerIndentSize / 2);
            path.AddLine(x, centerY + centerIndentSize / 2, x - sideIndent, centerY + centerIndentSize / 2 - Scale(4));
            path.AddLine(x - sideIndent, centerY + centerIndentSize / 2 - Scale(4), x - sideIndent, centerY - centerIndentSize / 2 + Scale(4));
            path.AddLine(x - sideIndent, centerY - centerIndentSize / 2 + Scale(4), x, centerY - centerIndentSize / 2);
            path.AddLine(x, centerY - centerIndentSize / 2, x, y + cornerRadius);
            
            // Close back to top-left
            path.AddLine(x, y + cornerRadius, x + cornerRadius, y);
            
            // Every AddLine continues one figure, and CloseFigure joins the last point back to the
            // start so the fill and outline form a single closed shape.
            path.CloseFigure();
            return path;
        }
        
        /// <summary>
        /// Builds a rounded rectangle from four quarter arcs of diameter 2*radius, going clockwise
        /// from the top-left. GraphicsPath joins consecutive arcs with straight edges.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath CreateRoundedRectPath(int x, int y, int width, int height, int radius)
        {
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            int diameter = radius * 2;
            
            // Top-left corner
            path.AddArc(x, y, diameter, diameter, 180, 90);
            // Top-right corner
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            // Bottom-right corner
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            // Bottom-left corner
            path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            
            path.CloseFigure();
            return path;
        }

        private void _PictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse positions are passed in box pixels as they are, with no Zoom or offset
            // adjustment here.
            Screen.MouseMove(e.Location);
        }

        private void _PictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            Screen.MouseUp(e.Location);
        }

        private void _PictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            // The screen handles the press first. The viewer then marks itself selected only when
            // the click lies outside the screen rectangle, using the same inclusive edges as IsHit
            // but with the unscaled Screen.Size.
            Screen.MouseDown(e.Location);
            bool isScreen = true;
            if (e.Location.X < Screen.Location.X || e.Location.Y < Screen.Location.Y)
                isScreen = false;
            if (e.Location.X > Screen.Location.X + Screen.Size.Width || e.Location.Y > Screen.Location.Y + Screen.Size.Height)
                isScreen = false;
            this.IsSelected = !isScreen;
        }

        private void OnRectangleClick(editorControl ctrl)
        {
            // This reads ctrl.Module.moduleName, so the control passed in needs a non-null Module.
            MessageBox.Show("Control clicked: " + ctrl.Module.moduleName);
        }

        public override void Refresh()
        {
            // Overrides the base bubbling because the viewer is the top of the chain.
            // PictureBox.Refresh invalidates the box and repaints it at once, which runs
            // _PictureBox_Paint.
            _PictureBox.Refresh();
        }
    }
}
