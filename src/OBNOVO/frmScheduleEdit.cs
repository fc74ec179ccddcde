/*
 * Turns a comma-separated schedule value into an editable grid and back again. The constructor
 * splits the stored value, decodes each trimmed word through ScheduleTimes, and fills an enabled
 * box, an on box and a time text for each row. Save reverses this for every filled row and joins
 * the new words with commas. Save stops at the first time it cannot parse, so a grid with one bad
 * row changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Edits a schedule setting: a comma-separated list of words, each an enabled flag, an on/off
    /// flag and a time of day in seconds (ScheduleTimes). One row per word; OK writes them back
    /// as hex.
    /// </summary>
    public class frmScheduleEdit : Form
    {
        /// <summary>
        /// Kept so Save can write the joined words back into the same Config the caller passed in.
        /// </summary>
        private readonly Config setting;
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true };

        public frmScheduleEdit(Config setting)
        {
            this.setting = setting;
            Text = setting.name;
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(420, 320);
            grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Enabled" });
            grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "On" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Time (HH:mm:ss)" });

            // A null or empty value gives an empty grid, and empty items such as the gap in ",,"
            // are dropped.
            foreach (string word in (setting.value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                uint time = ScheduleTimes.getScheduleTimeFromHexString(word.Trim());
                // Seconds are shown as hours, minutes and seconds; a stored time of 3723 seconds
                // appears as 01:02:03.
                grid.Rows.Add(ScheduleTimes.getTimeEnabled(time) == 1, ScheduleTimes.getTimeOnOff(time) == 1,
                    TimeSpan.FromSeconds(ScheduleTimes.getTimeValue(time)).ToString(@"hh\:mm\:ss"));
            }

            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Save();
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(grid);
            Controls.Add(ok);
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        private void Save()
        {
            var words = new List<string>();
            // The blank entry row at the bottom is skipped, so it adds no word.
            foreach (DataGridViewRow row in grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow))
            {
                // An empty cell gives an empty string here, which fails the parse and warns the
                // user instead of saving a zero time.
                if (!TimeSpan.TryParseExact(row.Cells[2].Value as string ?? "", @"hh\:mm\:ss", CultureInfo.InvariantCulture, out TimeSpan t))
                {
                    MessageBox.Show("Enter each time as HH:mm:ss.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // An unticked box on a row added by the user can hold null rather than false;
                // true.Equals turns both into 0.
                uint enabled = true.Equals(row.Cells[0].Value) ? 1u : 0u;
                uint on = true.Equals(row.Cells[1].Value) ? 1u : 0u;
                // The parsed time goes back in seconds, so 01:02:03 is stored as 3723, matching
                // what the constructor decoded.
                words.Add(new ScheduleTimes(enabled, on, (uint)t.TotalSeconds).ToHexString());
            }
            setting.value = string.Join(",", words);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
