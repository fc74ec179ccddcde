/*
 * Shows a picker for 64 colours, each in a bright and a dimmed shade, and converts between a
 * colour and a 6-bit index plus dim flag. Setup draws every swatch once into a bitmap that the
 * docked panel stretches, and records each swatch's rectangle in bright and dim. The click handler
 * scales the click back to bitmap pixels, hit-tests those rectangles, stores the choice in
 * result_idx and result_dim, and closes the form. The static helpers carry the dim flag in alpha
 * (1 dimmed, 0 bright), with RGB always at the bright levels, so the Color constructor can decode
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DALVIREX
{
    public partial class frm_col : Form
    {
        /// <summary>
        /// rect is the swatch's bounds in bitmap pixels, not panel pixels, so hit tests must scale
        /// the click first.
        /// </summary>
        public struct btnCol {
            public Rectangle rect;
            public byte idx;
        };

        /// <summary>
        /// Layout in bitmap pixels: the bright block starts 10 px down and the dim block 200 px
        /// down, below the bright block's 4×45-px rows.
        /// </summary>
        byte offset_x = 10;
        byte b_offset_y = 10;
        byte d_offset_y = 200;

        byte size_x = 40;
        byte size_y = 40;

        byte gap_x = 5;
        byte gap_y = 5;

        /// <summary>
        /// Sized in Setup to fit the layout: the rightmost column ends at 10+16×45+40 = 770 and the
        /// lowest dim row at 200+3×45+40 = 375.
        /// </summary>
        Bitmap colBmp;

        /// <summary>
        /// Indexed by colour index 0–63, filled by Setup.
        /// </summary>
        public btnCol[] bright;
        public btnCol[] dim;

        /// <summary>
        /// Start as the initial selection, so closing without a swatch click leaves the passed-in
        /// choice unchanged.
        /// </summary>
        public byte result_idx;
        public bool result_dim;

        public frm_col(byte idx, bool dimmed)
        {
            this.SuspendLayout();
            InitializeComponent();

            Setup(idx, dimmed);

            this.ResumeLayout(true);
        }

        public frm_col(Color selectColour)
        {
            // Keeps the top two bits of each channel as red bits 5–4, green 3–2 and blue 1–0. For
            // example, R=255, G=85, B=32 gives 0x30|0x04|0x00 = 0x34. This inverts red/green/blue,
            // whose levels 32, 85, 170 and 255 have top bits 00, 01, 10 and 11.
            byte idx = (byte)(((selectColour.R & 0xC0) >> 2) |
                                ((selectColour.G & 0xC0) >> 4) |
                                ((selectColour.B & 0xC0) >> 6));

            // Reads the dim flag from alpha's low bit, as written by FromIndex and
            // ToColourPlusDim.
            bool dimmed = (selectColour.A & 0x01) > 0;

            this.SuspendLayout();
            InitializeComponent();

            Setup(idx, dimmed);

            this.ResumeLayout(true);
        }

        /// <summary>
        /// Stores the initial choice, builds both swatch arrays and renders the whole picker into
        /// colBmp, outlining the swatch whose colour equals the initial one.
        /// </summary>
        void Setup(byte idx, bool dimmed)
        {
            result_idx = idx;
            result_dim = dimmed;

            bright = new btnCol[64];
            dim = new btnCol[64];

            byte x;
            byte y;

            byte count = 0;

            // Maps the 16 columns to on-screen positions, reversing every second group of four.
            byte[] order = {
            0, 1, 2, 3,
            7, 6, 5, 4, 8,
            9, 10, 11, 15,
            14, 13, 12
            };

            Size btn_size = new Size(size_x, size_y);

            colBmp = new Bitmap(780, 385);
            using (Graphics g = Graphics.FromImage(colBmp))
            {
                g.Clear(Color.Black);

                using (Font bigFont = new Font("Calibri", 25, FontStyle.Bold))
                {
                    String str = "BRIGHT";
                    // Draws each label letter by letter down the first column, centred on x =
                    // offset_x+21 and stepping 28 px per letter.
                    int stringY = b_offset_y - 2;
                    foreach (char c in str)
                    {
                        float offset = g.MeasureString(c.ToString(), bigFont).Width / 2;
                        g.DrawString(c.ToString(), bigFont, Brushes.White,
                            offset_x + 21 - offset, stringY);
                        stringY += 28;
                    }
                    str = "DIM";
                    stringY = (int)d_offset_y + 35;
                    foreach (char c in str)
                    {
                        float offset = g.MeasureString(c.ToString(), bigFont).Width / 2;
                        g.DrawString(c.ToString(), bigFont, Brushes.White,
                            offset_x + 21 - offset, stringY);
                        stringY += 28;
                    }
                }

                using (Pen grayPen = new Pen(Color.White, 1f))
                {
                    // Frames the label column beside each block; 4×40 + 3×5 = 175 px tall,
                    // matching the four swatch rows.
                    g.DrawRectangle(grayPen, new Rectangle(this.offset_x - 2, b_offset_y, size_x, (size_y * 4) + (gap_y * 3)));
                    g.DrawRectangle(grayPen, new Rectangle(this.offset_x - 2, d_offset_y, size_x, (size_y * 4) + (gap_y * 3)));
                }

                // Colour of the current selection; each swatch with this exact colour gets the
                // outline. Index 0 is (32,32,32) both bright and dim, so both of its swatches are
                // outlined.
                Color notCol = get_idx_col(idx, dimmed);
                
                using (SolidBrush brush = new SolidBrush(Color.Black))
                {
                    // count = x×4 + y, so x = idx>>2 (red and green levels) picks the column and y
                    // = the blue level picks the row. For example, idx 23 has x=5, y=3, giving
                    // left 10+(6+1)×45 = 325 and top 10+3×45 = 145.
                    for (x = 0; x < 16; x++)
                    {
                        for (y = 0; y < 4; y++)
                        {
                            // bright
                            brush.Color = get_idx_col(count, false);
                            // The +1 leaves column 0 for the label.
                            bright[count].rect = (new Rectangle(
                                new Point(this.offset_x + (order[x]+1) * (size_x + gap_x),
                                b_offset_y + (y * (size_y + gap_y))), btn_size));
                            g.FillRectangle(brush, bright[count].rect);
                            // Draws a 2-px white outline, then a 2-px black one inset by a pixel,
                            // so the mark shows on light and dark swatches.
                            if (notCol == brush.Color)
                            {
                                using (Pen datpen = new Pen(Color.White, 2f))
                                {
                                    g.DrawRectangle(datpen, bright[count].rect.X + 1, bright[count].rect.Y + 1,
                                        bright[count].rect.Width - 2, bright[count].rect.Height - 2);
                                    datpen.Color = Color.Black;
                                    g.DrawRectangle(datpen, bright[count].rect.X + 2, bright[count].rect.Y + 2,
                                        bright[count].rect.Width - 4, bright[count].rect.Height - 4);
                                }
                            }

                            // dim
                            brush.Color = get_idx_col(count, true);
                            dim[count].rect = (new Rectangle(
                                new Point(this.offset_x + (order[x] + 1) * (size_x + gap_x), d_offset_y + (y * (size_y + gap_y))), btn_size));
                            g.FillRectangle(brush, dim[count].rect);
                            if (notCol == brush.Color)
                            {
                                using (Pen datpen = new Pen(Color.White, 2f))
                                {
                                    g.DrawRectangle(datpen, dim[count].rect.X + 1, dim[count].rect.Y + 1,
                                        dim[count].rect.Width - 2, dim[count].rect.Height - 2);
                                    datpen.Color = Color.Black;
                                    g.DrawRectangle(datpen, dim[count].rect.X + 2, dim[count].rect.Y + 2,
                                        dim[count].rect.Width - 4, dim[count].rect.Height - 4);
                                }
                            }

                            count++;
                        }
                    }
                }
            }

            this.panel1.BackgroundImage = colBmp;
        }

        /// <summary>
        /// Converts panel coordinates to bitmap pixels, since the stretched image can differ from
        /// the panel size. With a 1560-px-wide panel, a click at x=650 maps to 650×780/1560 = 325.
        /// </summary>
        private void panel1_MouseClick(object sender, MouseEventArgs e)
        {
            float x = e.X;
            x *= this.panel1.BackgroundImage.Width;
            x /= this.panel1.Width;
            float y = e.Y;
            y *= this.panel1.BackgroundImage.Height;
            y /= this.panel1.Height;

            bool closing = false;
            int count = 0;

            while (!closing && count < 64)
            {
                // Edges are inclusive; the 5-px gaps keep neighbours apart, and a click in a gap
                // or label area matches nothing and leaves the form open.
                if ((x >= bright[count].rect.X &&
                    x <= bright[count].rect.X + bright[count].rect.Width) &&
                    (y >= bright[count].rect.Y &&
                    y <= bright[count].rect.Y + bright[count].rect.Height))
                {
                    closing = true;
                    this.result_idx = (byte)count;
                    this.result_dim = false;
                    this.Close();
                }
                // Runs only if no bright swatch matched, so each click sets the result and closes
                // the form at most once.
                if (!closing &&
                    (x >= dim[count].rect.X &&
                   x <= dim[count].rect.X + bright[count].rect.Width) &&
                   (y >= dim[count].rect.Y &&
                   y <= dim[count].rect.Y + bright[count].rect.Height))
                {
                    closing = true;
                    this.result_idx = (byte)count;
                    this.result_dim = true;
                    this.Close();
                }

                count++;
            }
        }

        /// <summary>
        /// Scans all 64 indices for col_idx and builds an opaque colour from the channel levels.
        /// Any col_idx outside 0–63 falls through to black.
        /// </summary>
        static Color get_idx_col(int col_idx, bool dimmed)
        {
            for (byte y = 0; y < 8; y++)
            {
                for (byte x = 0; x < 8; x++)
                {
                    byte idx = (byte)(x + y * 8);
                    if (idx == col_idx)
                    {
                        double r = red(idx, dimmed);
                        double g = green(idx, dimmed);
                        double b = blue(idx, dimmed);

                        return Color.FromArgb((byte)r, (byte)g, (byte)b);
                    }
                }
            }

            return Color.Black;
        }

        /// <summary>
        /// Floor for every channel, so level 0 shows as dark grey (32) rather than black; its top
        /// bits are still 00, so decoding is unaffected.
        /// </summary>
        static byte min_lvl = 32;

        /// <summary>
        /// Takes bits 5–4 of idx as the red level 0–3.
        /// </summary>
        public static int red(byte idx, bool dimmed)
        {
            byte lvl = (byte)((idx & 0x30) >> 4);

            // Equals lvl×85, spreading levels 0–3 over 0, 85, 170 and 255.
            int rVal = lvl + (lvl << 2) + (lvl << 4) + (lvl << 6);

            if (dimmed == true)
            {
                // Dimming gives three quarters: 85→63, 170→127 and 255→191; level 0 stays at the
                // floor.
                rVal *= 3;
                rVal /= 4;
            }

            if (rVal < min_lvl) rVal = min_lvl;

            return rVal;
        }

        /// <summary>
        /// Same scaling as red, from bits 3–2.
        /// </summary>
        public static int green(byte idx, bool dimmed)
        {
            byte lvl = (byte)((idx & 0x0C) >> 2);

            int gVal = lvl + (lvl << 2) + (lvl << 4) + (lvl << 6);

            if (dimmed == true)
            {
                gVal *= 3;
                gVal /= 4;
            }

            if (gVal < min_lvl) gVal = min_lvl;

            return gVal;
        }

        /// <summary>
        /// Same scaling as red, from bits 1–0.
        /// </summary>
        public static int blue(byte idx, bool dimmed)
        {
            byte lvl = (byte)(idx & 0x03);

            int bVal = lvl + (lvl << 2) + (lvl << 4) + (lvl << 6);

            if (dimmed == true)
            {
                bVal *= 3;
                bVal /= 4;
            }

            if (bVal < min_lvl) bVal = min_lvl;

            return bVal;

        }

        /// <summary>
        /// Packs the dim flag into alpha and keeps RGB undimmed, so the result is a code for
        /// frm_col(Color), not a displayable colour.
        /// </summary>
        public static Color FromIndex(byte idx, bool dimmed)
        {
            byte alpha = (byte)(dimmed ? 1 : 0);
            return Color.FromArgb(alpha, red(idx, false), green(idx, false), blue(idx, false));
        }

        /// <summary>
        /// Takes a displayed swatch colour (dimmed shades included) and returns its FromIndex-style
        /// code. For example, (63,63,191) matches index 23 dimmed and becomes alpha 1 with
        /// (85,85,255).
        /// </summary>
        public static Color ToColourPlusDim(Color colour)
        {
            // force alpha so it doesn't get confused
            colour = Color.FromArgb(255, colour);

            bool dimmed = false;
            byte colByte = 0;

            // Tests bright before dim at each index, so (32,32,32) resolves to index 0 bright.
            for(colByte = 0; colByte < 64; colByte++)
            {
                
                dimmed = false;
                if (colour == get_idx_col(colByte, dimmed))
                    break;
                dimmed = true;
                if (colour == get_idx_col(colByte, dimmed))
                    break;
            }

            // not found, set to default
            if(colByte >= 64)
            {
                // Any colour not on the palette maps to index 0, bright.
                colByte = 0;
                dimmed = false;
            }

            byte alpha = (byte)(dimmed ? 1 : 0);

            return Color.FromArgb(alpha, red(colByte, false),
                                        green(colByte, false), 
                                        blue(colByte, false));
        }
    }
}
