/*
 * Shows the stored preference values in a fixed-size dialog and writes them back only when OK is
 * pressed. The constructor seeds each check box and the user-level list from the Preferences
 * properties. BtnOK_Click copies them back one by one and also sets Globals.selUserLevel, so the
 * new level is used without reading the preferences again. Cancel, Escape or closing the window
 * writes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// File › Preferences: the options held in preferences.json. OK writes them through
    /// Preferences and applies the user level at once.
    /// </summary>
    public class frmPreferences : Form
    {
        private CheckBox chkCheckUpdates;
        private CheckBox chkCheckCanUpdates;
        private CheckBox chkBackupConfigs;
        private CheckBox chkDebug;
        private CheckBox chkDiagnosticButtonCreator;
        private ComboBox cmbUserLevel;

        public frmPreferences()
        {
            this.Text = "Preferences";
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(360, 250);

            // Each box starts from its stored preference, so reopening the dialog shows the last
            // saved choices.
            chkCheckUpdates = new CheckBox { Left = 20, Top = 15, Width = 320, Text = "Check for software updates", Checked = Preferences.CheckUpdates };
            chkCheckCanUpdates = new CheckBox { Left = 20, Top = 45, Width = 320, Text = "Check for CANLib updates", Checked = Preferences.CheckCanUpdates };
            chkBackupConfigs = new CheckBox { Left = 20, Top = 75, Width = 320, Text = "Back up configurations", Checked = Preferences.BackupConfigs };
            chkDebug = new CheckBox { Left = 20, Top = 105, Width = 320, Text = "Debug", Checked = Preferences.Debug };
            chkDiagnosticButtonCreator = new CheckBox { Left = 20, Top = 135, Width = 320, Text = "Enable diagnostic button creator", Checked = Preferences.EnableDiagnosticButtonCreator };

            var lblUserLevel = new Label { Left = 20, Top = 173, Width = 80, Text = "User level:" };
            cmbUserLevel = new ComboBox { Left = 110, Top = 170, Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
            // The list holds just the three UserLevels values, and DropDownList stops free text,
            // so only these can be chosen and saved.
            cmbUserLevel.Items.AddRange(new object[] { UserLevels.Essential, UserLevels.Intermediate, UserLevels.Advanced });
            // The stored number is cast to the enum; if it matches none of the three items,
            // nothing is selected and OK then leaves the level unchanged.
            cmbUserLevel.SelectedItem = (UserLevels)Preferences.CheckUserlevel;

            var btnOK = new Button { Text = "OK", Left = 170, Top = 210, Width = 80 };
            btnOK.Click += BtnOK_Click;
            var btnCancel = new Button { Text = "Cancel", Left = 260, Top = 210, Width = 80, DialogResult = DialogResult.Cancel };
            // Enter runs BtnOK_Click; the OK button has no DialogResult of its own, so the handler
            // must set one to close the dialog.
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;

            this.Controls.Add(chkCheckUpdates);
            this.Controls.Add(chkCheckCanUpdates);
            this.Controls.Add(chkBackupConfigs);
            this.Controls.Add(chkDebug);
            this.Controls.Add(chkDiagnosticButtonCreator);
            this.Controls.Add(lblUserLevel);
            this.Controls.Add(cmbUserLevel);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            Preferences.CheckUpdates = chkCheckUpdates.Checked;
            Preferences.CheckCanUpdates = chkCheckCanUpdates.Checked;
            Preferences.BackupConfigs = chkBackupConfigs.Checked;
            Preferences.Debug = chkDebug.Checked;
            Preferences.EnableDiagnosticButtonCreator = chkDiagnosticButtonCreator.Checked;
            // The type test fails when nothing is selected, which keeps both the stored and the
            // global level as they were.
            if (cmbUserLevel.SelectedItem is UserLevels level)
            {
                Preferences.CheckUserlevel = (int)level;
                Globals.selUserLevel = level;
            }
            // Setting DialogResult on a modal dialog closes it and tells the caller the
            // preferences were saved.
            this.DialogResult = DialogResult.OK;
        }
    }
}
