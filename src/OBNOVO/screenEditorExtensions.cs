/*
 * Extension methods on System.Drawing types used by the editor: high-quality image resizing, a
 * clamped per-channel colour shift used for button gradients, and rounded-rectangle drawing and
 * filling that share one path builder, RoundedRect.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;


//This contains extension methods that extend the functionality of certain .NET framework classes.
namespace OBNOVO
{
    public static class screenEditorExtensions
    {
        //This resizes images.
        public static Bitmap Resize(this Image image, int width, int height)
        {
            Rectangle destinationRectangle = new Rectangle(0, 0, width, height);
            // The output is exactly width by height, so the source's aspect ratio is not kept.
            Bitmap output = new Bitmap(width, height);

            output.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(output))
            {
                // SourceCopy replaces destination pixels instead of blending them with the empty
                // bitmap.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the source beyond its edges, so bicubic sampling at the
                    // border does not pull in transparent pixels and leave a faint halo.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destinationRectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return output;
        }

        //This shifts each channel of a colour by the given amount, clamped to the valid range.
        public static Color Grade(this Color col, int gradient)
        {
            // Each channel is shifted and clamped to 0 to 255 on its own, and alpha is not carried
            // over, so the result is opaque: RGB(10,200,250) graded by 20 gives RGB(30,220,255),
            // and graded by -20 gives RGB(0,180,230).
            int red = col.R;
            int green = col.G;
            int blue = col.B;

            int redDifference = red + gradient;
            if (redDifference < 0)
                redDifference = 0;
            else if (redDifference > 0xFF)
                redDifference = 0xFF;

            int greenDifference = green + gradient;
            if (greenDifference < 0)
                greenDifference = 0;
            else if (greenDifference > 0xFF)
                greenDifference = 0xFF;

            int blueDifference = blue + gradient;
            if (blueDifference < 0)
                blueDifference = 0;
            else if (blueDifference > 0xFF)
                blueDifference = 0xFF;

            Color returnColor = Color.FromArgb((byte)redDifference, (byte)greenDifference, (byte)blueDifference);

            return returnColor;
        }

        //This draws a rounded rectangle.
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }
            if (pen == null)
            {
                throw new ArgumentNullException("pen");
            }

            // The path is disposed after drawing, so each call builds its own new path.
            using (System.Drawing.Drawing2D.GraphicsPath path = RoundedRect(bounds, cornerRadius))
            {
                graphics.DrawPath(pen, path);
            }
        }
        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }
            if (brush == null)
            {
                throw new ArgumentNullException("brush");
            }

            using (System.Drawing.Drawing2D.GraphicsPath path = RoundedRect(bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public static System.Drawing.Drawing2D.GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            // Each arc uses a square of side twice the radius, moved into a corner: for bounds 0,0
            // sized 100x40 with radius 10, the arc box sits at 0,0, then 80,0, then 80,20, then
            // 0,20, each 20x20, and CloseFigure joins them with the straight sides.
            int diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            Rectangle arc = new Rectangle(bounds.Location, size);
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            // A radius of 0 is handled as a plain rectangle path instead of arcs.
            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc  
            path.AddArc(arc, 180, 90);

            // top right arc  
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // bottom right arc  
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc 
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }
    }
}
