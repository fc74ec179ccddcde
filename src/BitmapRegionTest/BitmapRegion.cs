/*
 * Shapes a form or button to the opaque part of a bitmap. CreateControlRegion sizes the control to
 * the image, sets the image as the background and assigns a Region built by
 * CalculateControlGraphicsPath. That path comes from scanning each row for runs of pixels that
 * differ from the top-left pixel's colour, adding one rectangle one pixel high for each run.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BitmapRegionTest
{
    public class BitmapRegion
    {
        public BitmapRegion()
        {
        }

        public static void CreateControlRegion(Control control, Bitmap bitmap)
        {
            // Null input leaves the control untouched, and a control that is neither a Form nor a
            // Button is only resized.
            if (control == null || bitmap == null)
                return;

            control.Width = bitmap.Width;
            control.Height = bitmap.Height;

            if (control is Form)
            {
                control.Width = control.Width + 15; //zanimljivo tako mi to pase. radi ivica forme
                control.Height = control.Height + 35;//mislim da je 35 zbog naslovne trake sa dugmetima za min max close.

                control.BackgroundImage = bitmap;
                control.Region = new Region(CalculateControlGraphicsPath(bitmap));
            }
            else if (control is Button)
            {
                Button button = (Button)control;
                button.Text = "";
                button.Cursor = Cursors.Hand;
                button.BackgroundImage = bitmap;

                button.Region = new Region(CalculateControlGraphicsPath(bitmap));
            }
        }

        public static GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            // The top-left pixel sets the transparent colour, so the bitmap needs at least one
            // pixel or GetPixel throws.
            Color colorTransparent = bitmap.GetPixel(0, 0);
            int colorTransparentStartPointPosX = 0;

            for (int iRow = 0; iRow < bitmap.Height; ++iRow)
            {
                colorTransparentStartPointPosX = 0;
                for (int iCol = 0; iCol < bitmap.Width; ++iCol)
                {
                    if (bitmap.GetPixel(iCol, iRow) != colorTransparent)
                    {
                        colorTransparentStartPointPosX = iCol;
                        //this is noone-transparent pixzel
                        int xEndTransparentAreaPosition = 0;
                        for (xEndTransparentAreaPosition = iCol; xEndTransparentAreaPosition < bitmap.Width; ++xEndTransparentAreaPosition)
                        {
                            if (bitmap.GetPixel(xEndTransparentAreaPosition, iRow) == colorTransparent)
                            {
                                break;
                            }
                        }
                        // Worked example: a run that starts at column 3 and ends where column 8 is
                        // transparent gives X = 4 and width 8 - 1 - 3 - 1 = 3.
                        graphicsPath.AddRectangle(new Rectangle(colorTransparentStartPointPosX + 1, iRow, xEndTransparentAreaPosition - 1 - colorTransparentStartPointPosX - 1, 1)); //ovo 1 znaci jednu vissokakvih
                        // Jumping to the run's end, followed by the loop's increment, resumes the
                        // scan just after the transparent pixel that ended the run.
                        iCol = xEndTransparentAreaPosition;
                    }
                }
            }

            return graphicsPath;
        }
    }
}
