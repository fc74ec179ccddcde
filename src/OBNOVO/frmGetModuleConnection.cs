using System.Collections.Generic;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Asks which of several possible connections to make when one module is dropped on another.</summary>
    public class frmGetModuleConnection : Form
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public frmGetModuleConnection()
        {
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(420, 300);
            var ok = new Button { Text = "Connect", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            list.DoubleClick += (s, e) => { if (list.SelectedItem != null) DialogResult = DialogResult.OK; };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        /// <summary>The chosen connection, or null when the dialog is cancelled or nothing is chosen.</summary>
        public ModuleConnection GetConnection(Module dropped, Module target, List<ModuleConnection> connections)
        {
            Text = "Connect " + dropped.FriendlyName + " to " + target.FriendlyName;
            list.DisplayMember = nameof(ModuleConnection.description);
            list.DataSource = connections;
            return ShowDialog() == DialogResult.OK ? list.SelectedItem as ModuleConnection : null;
        }
    }
}
