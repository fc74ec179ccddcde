/*
 * Models the parts of a lightbar editor that sit beside the main control: LED shapes drawn as
 * rounded-top paths, button images with regions cut from their bitmaps, small modal dialogs that
 * return a typed or picked code, and a one-shot timer that recolours a status strip. DrawnLED
 * reads LEDWidth and LEDHeight from its owning cntrlLightbarGUI each time DrawLED runs, so the
 * shape follows that control's current size. SpecialTextIngredients is passed into DrawLED to add
 * a text outline that moves and rotates with the LED. Each prompt class shows its dialog from its
 * constructor, so the caller reads Result right after construction and then disposes the prompt.
 */
using ICSharpCode.SharpZipLib.Zip;
using Svg;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Security.Policy;
using System.Timers;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Pairs a button bitmap with a colour name and computes its outline and clip region once, when
    /// the object is built.
    /// </summary>
    public class ButtonIngredients
    {
        public string Colour { get; set; }
        public Bitmap Bitmap { get; set; }
        public GraphicsPath GraphicsPath { get; set; }
        public Region Region { get; set; }
        public ButtonIngredients(Bitmap bitmap, string colour)
        {
            Colour = colour;
            Bitmap = bitmap;
            // The outline comes from the bitmap through the BitmapRegion helper, and the Region
            // below is built from that same path, so both describe the same shape.
            GraphicsPath = BitmapRegionTest.BitmapRegion.CalculateControlGraphicsPath(bitmap);
            Region = new Region(GraphicsPath);
        }
    }

    /// <summary>
    /// One LED on the drawn lightbar; the constructor only stores placement, and the paths and
    /// region stay null until DrawLED runs.
    /// </summary>
    public class DrawnLED
    {
        public cntrlLightbarGUI cntrlLightbarGUI { get; set; }
        public Region LEDRegion { get; set; }
        public GraphicsPath GraphicsPath { get; set; }
        public GraphicsPath TextPath { get; set; }

        public bool Selected { get; set; }
        public string ButtonColour { get; set; }
        /// <summary>
        /// Position of the LED within the layout, unscaled; DrawLED multiplies it by Ratio before
        /// use.
        /// </summary>
        public PointF StartPoint { get; set; }  
        /// <summary>
        /// A second offset that is added to StartPoint, scaled by the same Ratio.
        /// </summary>
        public PointF TranslatePoint { get; set; }
        public int Rotation { get; set; }
        public bool Transparent { get; set; }
        public bool InUse { get; set; }
        public Module CorrespondingModule { get; set; }
        public LightbarGUIType LightbarGUIType { get; set; }



        public DrawnLED(cntrlLightbarGUI _cntrlLightbarGUI, PointF startPoint, float xTranslate, float yTranslate, LightbarGUIType lightbarGUIType, int Rotate = 0)
        {
            this.cntrlLightbarGUI = _cntrlLightbarGUI;
            this.StartPoint = new PointF(startPoint.X, startPoint.Y);
            this.TranslatePoint = new PointF(xTranslate, yTranslate);
            this.Rotation = Rotate;
            this.LightbarGUIType = lightbarGUIType;

        }

        /// <summary>
        /// Rebuilds GraphicsPath, TextPath and LEDRegion, replacing any earlier ones. The angle
        /// comes from the Rotate argument, and Ratio scales the size, the offsets and the corner
        /// arc together, so Ratio 2 doubles every measure.
        /// </summary>
        public void DrawLED(SpecialTextIngredients SpecialText = null, int Rotate = 0, float Ratio = 1.0f)
        {
            float gWidth = cntrlLightbarGUI.LEDWidth * Ratio;
            float gHeight = cntrlLightbarGUI.LEDHeight * Ratio;
            PointF startPoint = new PointF(StartPoint.X * Ratio, StartPoint.Y * Ratio);
            PointF translatePoint = new PointF(TranslatePoint.X * Ratio, TranslatePoint.Y * Ratio);
            // The arc box is 10 units across at Ratio 1, so each rounded top corner has a radius
            // of 5; at Ratio 2 the box is 20 and the radius 10.
            float arcSize = 10 * Ratio;
            var rectangle = new System.Drawing.RectangleF(0, 0, gWidth, gHeight);
            var mat = new System.Drawing.Drawing2D.Matrix();
            // Matrix.Translate and Rotate prepend by default, so points get the steps in reverse
            // order: the upward shift, then the rotation, then the optional correction, and this
            // placement last.
            mat.Translate(translatePoint.X + startPoint.X, translatePoint.Y + startPoint.Y); 
            // For angles strictly between 90 and 270 the rotated shape would extend to the left of
            // its anchor. Moving it back by its width along its rotated x axis keeps it over the
            // same span. At 180, cos is -1 and sin is 0, so the shift is (+gWidth, 0), and a
            // bottom edge that rotated onto 0..-gWidth lands back on 0..gWidth.
            if (Rotate > 90 && Rotate < 270)
            {
                mat.Translate((-gWidth) * (float)Math.Cos((Rotate) * Math.PI / 180), (-gWidth) * (float)Math.Sin((Rotate) * Math.PI / 180));
            }
            mat.Rotate(Rotate);
            // Applied first to the points: it lifts the rectangle so that its bottom edge, not its
            // top, lies on the anchor and serves as the pivot for the rotation.
            mat.Translate(0, -gHeight);
            GraphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
            GraphicsPath.StartFigure();
            // Two 90-degree arcs round the top-left and top-right corners. The path joins the
            // second arc to the bottom-right point by itself, and CloseFigure joins the
            // bottom-left point back to the first arc, so the top is rounded and the bottom is
            // square.
            GraphicsPath.AddArc(rectangle.X, rectangle.Y, arcSize, arcSize, 180, 90);
            GraphicsPath.AddArc(rectangle.Right - arcSize, rectangle.Y, arcSize, arcSize, 270, 90);
            GraphicsPath.AddLine(new PointF(rectangle.Right, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Bottom));
            GraphicsPath.CloseFigure();
            GraphicsPath.Transform(mat);
            if(SpecialText != null)
            {
                TextPath = new System.Drawing.Drawing2D.GraphicsPath();
                TextPath.StartFigure();
                // The text origin is the LED box divided by the factors: with a width of 40 and
                // XFactor 4 the text starts 10 units in. It gets the same matrix as the outline,
                // so it turns with the LED; the font size is 10 scaled by Ratio.
                TextPath.AddString(SpecialText.SpecialText, new FontFamily("Calibri"), (int)FontStyle.Bold, 10 * Ratio, new PointF(rectangle.X + (rectangle.Width / SpecialText.XFactor), rectangle.Y + (rectangle.Height / SpecialText.YFactor)), StringFormat.GenericDefault);
                TextPath.CloseFigure();
                TextPath.Transform(mat);
            } else
            {
                // Clearing it means a redraw without text removes any outline left by an earlier
                // call.
                TextPath = null;
            }
            // The region is built from the transformed outline, so it matches the position and
            // rotation just drawn.
            LEDRegion = new Region(GraphicsPath);
        }
    }

    /// <summary>
    /// Text to print inside an LED, with divisors that place it within the LED box; a factor of 0
    /// would divide by zero.
    /// </summary>
    public class SpecialTextIngredients
    {
        public string SpecialText { get; set; }
        public float XFactor { get; set; }
        public float YFactor { get; set; }

        public SpecialTextIngredients(string specialText, float xFactor, float yFactor) { 
            SpecialText = specialText;
            XFactor = xFactor;
            YFactor = yFactor;
        }
    }


    /// <summary>
    /// Modal single-line text prompt whose dialog opens from the constructor.
    /// </summary>
    public class Prompt : IDisposable
    {



        private Form prompt { get; set; }
        public string Result { get; }

        public Prompt(string text, string caption, string body)
        {
            // ShowDialog blocks, so the constructor returns only after the user closes the window.
            Result = ShowDialog(text, caption, body);
        }

        string ShowDialog(string text, string caption, string body)
        {
            prompt = new Form()
            {
                Width = 500,
                Height = 150,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = caption,
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };
            Label textLabel = new Label() { Left = 50, Top = 20, Text = text, Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter };
            TextBox textBox = new TextBox() { Left = 50, Top = 50, Width = 400 };
            // The box starts filled with body, so the caller can offer a default value.
            textBox.Text = body;
            Button confirmation = new Button() { Text = "OK", Left = 350, Width = 100, Top = 70, DialogResult = DialogResult.OK};
            confirmation.Click += (sender, e) => { prompt.Close(); };
            prompt.Controls.Add(textBox);
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(textLabel);
            prompt.AcceptButton = confirmation;

            // The OK button carries DialogResult.OK. Any other way of closing, such as the
            // title-bar close, gives null instead of the text.
            return prompt.ShowDialog() == DialogResult.OK ? textBox.Text : null;
        }

        public void Dispose()
        {
            prompt?.Dispose();
        }
    }

    /// <summary>
    /// Modal prompt offering preset codes chosen by the lightbar type, or a code typed by hand.
    /// </summary>
    public class ManufacturerPrompt : IDisposable
    {
        private Form prompt { get; set; }
        public string Result { get; }
        string manufacturerCode = "";
        string lightBarType = "";

        public ManufacturerPrompt(string text, string caption, string body, string lightBar)
        {
            lightBarType = lightBar;
            Result = ShowDialog(text, caption, body);
        }

        string ShowDialog(string text, string caption, string body)
        {
            string manufacturerCode = "";
            Form prompt = new Form()
            {
                Width = 500,
                Height = 250,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = caption,
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };

            Label titleLabel = new Label { Left = 50, Top = 20, Text = text, Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter };

            TextBox textBox = new TextBox { Left = 50, Top = 75, Width = 400, Text = body, Visible = false };

            ComboBox manufacturerDropdown = new ComboBox { Left = 50, Top = 50, Width = 400 };
            manufacturerDropdown.Items.Add("Manual Code");
            // The match ignores case because both sides are upper-cased. A type that matches
            // neither marker leaves only the manual entry, and a null lightBar throws here.
            if (lightBarType.ToUpper().Contains("RAIDEN"))
            {
                manufacturerDropdown.Items.Add("1-RE48-2222-ABBA-BKXBKB-BSXBSB-KKKK-KK-6666-01-0000-3-LECE");
                manufacturerDropdown.Items.Add("1-RE42-2222-ACECA-BK0XKB-BS0XSB-KKKK-KK-66666-01-0000-3-LECE");
                manufacturerDropdown.Items.Add("1-RE48-1111-ABBA-ALAALA-AMAAMA-LLLL-LL-6666-01-0000-3-LECE");
            }
            else if (lightBarType.ToUpper().Contains("W3"))
            {
                manufacturerDropdown.Items.Add("W3-5M-110CM-AAC-OA-WA-WA-WA-OA-AAC-OA-RA-OA-RA-OA-AERO");
                manufacturerDropdown.Items.Add("W3-6M-127CM-BAC-BA-BA-BW-BW-BA-BA-BAC-BA-RA-BA-BA-BA");
                manufacturerDropdown.Items.Add("W3-7M-144CM-BBCBL-BO-BO-BW-BW-BW-BO-BO-BBCBL-ALU-ALU-ALU-ALU-ALU-ALU-ALU-CANNON");
            }
            // The text box is shown only while the manual entry is selected.
            manufacturerDropdown.SelectedIndexChanged += (sender, e) =>
            {
                textBox.Visible = manufacturerDropdown.SelectedItem?.ToString() == "Manual Code";
            };

            Button confirmation = new Button { Text = "Confirm", Left = 200, Width = 100, Top = 100, DialogResult = DialogResult.OK };
            confirmation.Click += (sender, e) =>
            {
                // A preset returns its own displayed string. The manual entry returns whatever was
                // typed, and no selection gives an empty string.
                switch (manufacturerDropdown.SelectedItem?.ToString())
                {
                    case "Manual Code": manufacturerCode = textBox.Text; break;
                    case "Silverblade": manufacturerCode = "1-S?48-????-BCCBB-CBBBC-CB7BBBB7BC-CTTTXCTTTC-KKKK-88-??1-???-?-R?"; break;
                    case "Tempest": manufacturerCode = "1-S?54-????-BBBBC-BBBBC-UUUUUKKKKK-TTTTTCCCTC-UKUK-UK-??1-???-?-R?CL"; break;
                    case "1-RE48-2222-ABBA-BKXBKB-BSXBSB-KKKK-KK-6666-01-0000-3-LECE": manufacturerCode = "1-RE48-2222-ABBA-BKXBKB-BSXBSB-KKKK-KK-6666-01-0000-3-LECE"; break;
                    case "1-RE42-2222-ACECA-BK0XKB-BS0XSB-KKKK-KK-66666-01-0000-3-LECE": manufacturerCode = "1-RE42-2222-ACECA-BK0XKB-BS0XSB-KKKK-KK-66666-01-0000-3-LECE"; break;
                    case "1-RE48-1111-ABBA-ALAALA-AMAAMA-LLLL-LL-6666-01-0000-3-LECE": manufacturerCode = "1-RE48-1111-ABBA-ALAALA-AMAAMA-LLLL-LL-6666-01-0000-3-LECE"; break;
                    case "W3-5M-110CM-AAC-OA-WA-WA-WA-OA-AAC-OA-RA-OA-RA-OA-AERO": manufacturerCode = "W3-5M-110CM-AAC-OA-WA-WA-WA-OA-AAC-OA-RA-OA-RA-OA-AERO"; break;
                    case "W3-6M-127CM-BAC-BA-BA-BW-BW-BA-BA-BAC-BA-RA-BA-BA-BA": manufacturerCode = "W3-6M-127CM-BAC-BA-BA-BW-BW-BA-BA-BAC-BA-RA-BA-BA-BA"; break;
                    case "W3-7M-144CM-BBCBL-BO-BO-BW-BW-BW-BO-BO-BBCBL-ALU-ALU-ALU-ALU-ALU-ALU-ALU-CANNON": manufacturerCode = "W3-7M-144CM-BBCBL-BO-BO-BW-BW-BW-BO-BO-BBCBL-ALU-ALU-ALU-ALU-ALU-ALU-ALU-CANNON"; break;
                    default: manufacturerCode = ""; break;
                }
            };

            // This is set after the handler is attached, so the handler runs at once and the text
            // box starts visible for the default manual entry.
            manufacturerDropdown.SelectedIndex = 0;

            prompt.Controls.Add(titleLabel);
            prompt.Controls.Add(manufacturerDropdown);
            prompt.Controls.Add(textBox);
            prompt.Controls.Add(confirmation);
            prompt.AcceptButton = confirmation;

            // Returns null when the dialog closes without Confirm.
            return prompt.ShowDialog() == DialogResult.OK ? manufacturerCode : null;
        }

        public void Dispose()
        {
            prompt?.Dispose();
        }
    }

    /// <summary>
    /// Modal prompt listing named codes in an editable combo box. It returns the code behind a
    /// picked name, or the raw text when the typed entry matches no list item.
    /// </summary>
    public class ComboPrompt : IDisposable
    {
        private Button addButton;
        private ComboBox manfCodeComboBox;
        private string returnText = null;
        /// <summary>
        /// A name-and-code pair. The combo box shows Manufacturer and treats Code as the value,
        /// through DisplayMember and ValueMember below.
        /// </summary>
        public class ManufacturerCode
        {
            private string myManufacturer;
            private string myCode;

            public ManufacturerCode(string strManufacturer, string strCode)
            {
                myManufacturer = strManufacturer;
                myCode = strCode;
            }

            public string Manufacturer
            {
                get { return myManufacturer; }
            }

            public string Code
            {
                get { return myCode; }
            }
        }

        private Form comboPrompt { get; set; }
        public string Result { get; }

        public ComboPrompt(string text, string caption, string body)
        {
            Result = ShowDialog(text, caption, body);
        }

        string ShowDialog(string text, string caption, string body)
        {
            comboPrompt = new Form()
            {
                Width = 500,
                Height = 150,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = caption,
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };
            Label textLabel = new Label() { Left = 50, Top = 20, Text = text, Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter };
            comboPrompt.Controls.Add(textLabel);

            manfCodeComboBox = new ComboBox();
            ArrayList manufacturerArrayCodes = new ArrayList
            {
                new ManufacturerCode("Tempest", "1-S?54-????-BBBBC-BBBBC-UUUUUKKKKK-TTTTTCCCTC-UKUK-UK-??1-???-?-R?CL"),
                new ManufacturerCode("Silverblade", "1-S?48-????-BCCBB-CBBBC-CB7BBBB7BC-CTTTXCTTTC-KKKK-88-??1-???-?-R?"),
                new ManufacturerCode("RAI-CA48C-S008", "1-RE48-1111-ABBA-ALAALA-AMAAMA-LLLL-LL-6666-01-0000-3-LECE"),
                new ManufacturerCode("RAI-CB42C-S001", "1-RE42-2222-ACECA-BK0XKB-BS0XSB-KKKK-KK-66666-01-0000-3-LECE"),
                new ManufacturerCode("RAI-CB48C-S001", "1-RE48-2222-ABBA-BKXBKB-BSXBSB-KKKK-KK-6666-01-0000-3-LECE")
            };
            manfCodeComboBox.DataSource = manufacturerArrayCodes;

            manfCodeComboBox.Location = new System.Drawing.Point(80, 35);
            manfCodeComboBox.IntegralHeight = false;
            manfCodeComboBox.MaxDropDownItems = 5;
            // DropDown style lets the user type freely, which is what leaves SelectedIndex at -1
            // in the OK handler.
            manfCodeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            manfCodeComboBox.Name = "Manufacturer Code";
            manfCodeComboBox.Size = new System.Drawing.Size(310, 70);
            manfCodeComboBox.TabIndex = 0;
            manfCodeComboBox.DisplayMember = "Manufacturer";
            manfCodeComboBox.ValueMember = "Code";

            manfCodeComboBox.SelectedIndexChanged += new EventHandler(ComboBox1_SelectedIndexChanged);
            addButton = new Button();
            addButton.Size = new System.Drawing.Size(40, 24);
            // Places the button right-aligned under the combo box: 80 + 310 - 40 gives X 350, and
            // Y is the combo's top plus its height.
            addButton.Location = new System.Drawing.Point(manfCodeComboBox.Location.X + manfCodeComboBox.Width - addButton.Width, manfCodeComboBox.Location.Y + manfCodeComboBox.Height);
            addButton.TabIndex = 1;
            addButton.Text = "OK";
            addButton.Click += new EventHandler(addButton_Click);


            comboPrompt.Controls.AddRange(new Control[] {
                 manfCodeComboBox, addButton });


           // returnText stays null unless the OK handler ran. Closing the window any other way
           // also returns null through the DialogResult check.
           return comboPrompt.ShowDialog() == DialogResult.OK ? returnText : null;
        }

        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
           
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            // -1 means the typed text matches no list item, so that text is returned as the code;
            // otherwise the selected pair supplies its Code.
            if (manfCodeComboBox.SelectedIndex == -1)
            {
                returnText = manfCodeComboBox.Text;
            } else
            {
                returnText = (manfCodeComboBox.SelectedItem as ManufacturerCode).Code;
            }
            // The button has no DialogResult of its own, so the form's result is set here before
            // closing; without this ShowDialog would not report OK.
            comboPrompt.DialogResult = DialogResult.OK;
            comboPrompt.Close();
        }
        public void Dispose()
        {
            comboPrompt?.Dispose();
        }
    }

    /// <summary>
    /// Timer that recolours a status strip and sets its label text as soon as it is constructed.
    /// </summary>
    public class StatusStripTimer : System.Timers.Timer
    {
        public string Message { get; set; }
        public Color statusStripColour { get; set; }

        /// <summary>
        /// The base timer gets half the given interval, so passing 4000 ms makes it fire after 2000
        /// ms. The strip must contain an item named toolStripStatusLabel, or the indexer returns
        /// null and setting Text throws.
        /// </summary>
        public StatusStripTimer(double interval, StatusStrip statusStrip, string message, System.Drawing.Color barColour) : base(interval / 2)
        {
            Enabled = true; // Enable it
            // With AutoReset off, Elapsed is raised once per start rather than repeatedly.
            AutoReset = false; // Tell it to only do once
            Message = message;
            statusStripColour = barColour;
            statusStrip.BackColor = barColour;
            statusStrip.Items["toolStripStatusLabel"].Text = message;
        }
    }
}
