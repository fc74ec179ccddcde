/*
 * Builds the About dialog in code. The constructor sets the window title from the application name
 * and fixes the dialog's size and border. It fills one label with the name, the running build's
 * version, and the latest release's version, date and notes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Help › About: the application name, this build's version and the latest release entry.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            var latest = AssemblyVersionHistory.GetLatestVersion();
            this.Text = "About " + ApplicationSettingsHelper.ApplicationName;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // The 420 by 200 client area holds the label from 20 to 400 across and the OK button
            // from 320 to 400 across at top 160.
            this.ClientSize = new Size(420, 200);

            var lblInfo = new Label
            {
                Left = 20,
                Top = 20,
                Width = 380,
                Height = 120,
                Text = ApplicationSettingsHelper.ApplicationName + "\n\n" +
                       "Version " + Globals.GetThisVersion() + "\n\n" +
                       $"Latest release: {latest.Major}.{latest.Minor}  {latest.Stamp:dd MMM yyyy}\n" +
                       string.Join("\n", latest.Note)
            };
            var btnOK = new Button
            {
                Text = "OK",
                Left = 320,
                Top = 160,
                Width = 80,
                DialogResult = DialogResult.OK
            };
            // Enter presses OK, and its DialogResult closes the dialog when it is shown modally.
            this.AcceptButton = btnOK;

            this.Controls.Add(lblInfo);
            this.Controls.Add(btnOK);
        }
    }
}
