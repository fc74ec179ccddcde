/*
 * Nothing is written to the setting until the OK handler copies the box text into setting.value
 * and closes with DialogResult.OK. Cancel or Escape closes without touching it, so the caller can
 * test DialogResult to learn whether anything changed.
 */
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Edits the text of a byte array setting, at most its max in length. OK writes it back.
    /// </summary>
    public class frmMegEdit : Form
    {
        private readonly TextBox txtValue = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };

        public frmMegEdit(Config setting)
        {
            Text = setting.name;
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(400, 250);
            // A max that is missing, not a number, or zero or less keeps the TextBox's default
            // length limit; a max of "20" stops typing at 20 characters.
            if (int.TryParse(setting.max, out int max) && max > 0) txtValue.MaxLength = max;
            // A null value opens as an empty box, so OK then stores an empty string rather than
            // null.
            txtValue.Text = setting.value ?? "";

            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => { setting.value = txtValue.Text; DialogResult = DialogResult.OK; Close(); };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(txtValue);
            Controls.Add(ok);
            Controls.Add(cancel);
            CancelButton = cancel;
        }
    }
}
