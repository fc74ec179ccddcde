/*
 * A progress bar that paints itself: the empty track, a filled part sized by Value over Maximum,
 * and then text centred over both. The Text and OverlayFont setters store a new value and call
 * Invalidate only when it differs, so the next OnPaint redraws with it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GALLATRO.Controls
{
    public partial class TextProgressBar : ProgressBar
    {
        private string _Text = "TextProgressBar";
        /// <summary>
        /// This font is kept apart from the inherited Font property. OnPaint both measures and
        /// draws the overlay text with it.
        /// </summary>
        private Font _Font = Control.DefaultFont;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Custom")]
        [System.ComponentModel.Description("Text value displayed in the centre of the progress bar")]
        public override string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                // Assigning the same text again causes no repaint.
                if (value != _Text)
                {
                    _Text = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Custom")]
        [System.ComponentModel.Description("The font of the text displayed on the progress bar")]
        public Font OverlayFont
        {
            get
            {
                return _Font;
            }
            set
            {
                if (value != _Font)
                {
                    _Font = value;
                    Invalidate();
                }
            }
        }
        public TextProgressBar()
        {
            InitializeComponent();
            this.ForeColor = Control.DefaultForeColor;
            // UserPaint makes the control call OnPaint instead of leaving the drawing to the
            // native bar. AllPaintingInWmPaint together with OptimizedDoubleBuffer draws
            // everything in one buffered pass, so the text is never painted over separately.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Building the rectangle of the progressbar:
            var rect = this.ClientRectangle;
            var g = e.Graphics;
            // The visual-style renderer is missing where visual styles are (Mono); the chunks are
            // then filled plainly.
            if (ProgressBarRenderer.IsSupported) ProgressBarRenderer.DrawHorizontalBar(g, rect);
            // At Value 0 only the track and the text are drawn.
            if (Value > 0)
            {
                // The float division keeps the fraction from truncating to zero. For example,
                // Value 30, Maximum 120 and a width of 200 give 0.25 × 200 = 50 pixels of fill.
                Rectangle progressRectangle = new Rectangle(
                    rect.X, 
                    rect.Y, 
                    (int)Math.Round(((float)Value / (float)Maximum) * rect.Width), 
                    rect.Height);

                if (ProgressBarRenderer.IsSupported) ProgressBarRenderer.DrawHorizontalChunks(g, progressRectangle);
                else g.FillRectangle(SystemBrushes.Highlight, progressRectangle);
            }
            // Calculating string location
            var stringSize = g.MeasureString(Text, _Font);
            // Width / 2 is an integer, and half the measured text size is subtracted from it. For
            // example, Width 200 and text 60 wide give 100 − 30 = 70.
            var location = new Point(Convert.ToInt32(Width / 2 - stringSize.Width / 2.0F),
                                    Convert.ToInt32(Height / 2 - stringSize.Height / 2.0F));
            // Drawing string
            g.DrawString(Text, _Font, new SolidBrush(this.ForeColor), location);
        }
    }
}
