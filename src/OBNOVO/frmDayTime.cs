/*
 * Converts a stored count of seconds or tenths into day, hour, minute and second fields and back
 * again. The constructor parses setting.value and splits it with TimeSpan. Save rebuilds the count
 * from the four fields, scales it for tenths, clamps it to max and then min, writes it back as
 * text and closes with OK.
 */
using System;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Edits a time setting held in seconds (tenths of a second for timeSecsDeciU16) as days,
    /// hours, minutes and seconds. OK writes the total, kept within the setting's min and max.
    /// </summary>
    public class frmDayTime : Form
    {
        private readonly Config setting;
        private readonly bool tenths;
        private readonly NumericUpDown numDays = new NumericUpDown { Maximum = 49710 };
        private readonly NumericUpDown numHours = new NumericUpDown { Maximum = 23 };
        private readonly NumericUpDown numMinutes = new NumericUpDown { Maximum = 59 };
        private readonly NumericUpDown numSeconds = new NumericUpDown { Maximum = 59.9M };

        public frmDayTime(Config setting)
        {
            this.setting = setting;
            tenths = setting.typeEnum == DataTypeEnum.timeSecsDeciU16;
            Text = setting.name;
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(330, 100);
            numSeconds.DecimalPlaces = tenths ? 1 : 0;
            numSeconds.Increment = tenths ? 0.1M : 1;

            // Read as whole seconds, with a fraction for tenths.
            decimal.TryParse(setting.value, out decimal seconds);
            // A value that does not parse leaves seconds at 0, so every field starts at zero. For
            // tenths, "12345" becomes 1234.5 s.
            if (tenths) seconds /= 10;
            TimeSpan t = TimeSpan.FromSeconds((double)seconds);
            // Days above the field's maximum are cut to it, because assigning a larger Value would
            // throw. The hour, minute and second parts are kept.
            numDays.Value = Math.Min(t.Days, numDays.Maximum);
            numHours.Value = t.Hours;
            numMinutes.Value = t.Minutes;
            // Integer division cuts the milliseconds to whole tenths before the decimal divide.
            // For example, 1234.5 s gives 20 min and 34 + 500 / 100 / 10 = 34.5 s.
            numSeconds.Value = t.Seconds + (tenths ? t.Milliseconds / 100 / 10M : 0);

            string[] labels = { "Days", "Hours", "Minutes", "Seconds" };
            NumericUpDown[] fields = { numDays, numHours, numMinutes, numSeconds };
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Left = 10 + i * 80, Top = 10, Width = 70 });
                fields[i].SetBounds(10 + i * 80, 30, 70, 20);
                Controls.Add(fields[i]);
            }

            var ok = new Button { Text = "OK", Left = 160, Top = 65, Width = 75 };
            ok.Click += (s, e) => Save();
            var cancel = new Button { Text = "Cancel", Left = 245, Top = 65, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Save()
        {
            // For example, 1 day, 2 h, 3 min and 4 s give ((24 + 2) × 60 + 3) × 60 + 4 = 93784.
            decimal seconds = ((numDays.Value * 24 + numHours.Value) * 60 + numMinutes.Value) * 60 + numSeconds.Value;
            // The cast drops any fraction left after scaling. In tenths mode, 34.5 s is stored as
            // 345.
            uint total = (uint)(tenths ? seconds * 10 : seconds);
            if (uint.TryParse(setting.max, out uint max) && total > max) total = max;
            // Max is applied before min, so when min exceeds max the result is min. A bound that
            // does not parse as uint is ignored.
            if (uint.TryParse(setting.min, out uint min) && total < min) total = min;
            setting.value = total.ToString();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
