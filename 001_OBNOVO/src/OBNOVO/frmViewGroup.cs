using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Lists the modules that a button's group settings hold.</summary>
    public class frmViewGroup : Form
    {
        public frmViewGroup(Module module, ModuleCollection modules)
        {
            Text = "View Group - " + module.FriendlyName;
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(400, 360);
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Setting", 150);
            list.Columns.Add("Module", 220);
            foreach (Config setting in module.Settings.Where(s => s.valueObject is buttonGroupType))
                foreach (Module member in ((buttonGroupType)setting.valueObject).GetGroups())
                    list.Items.Add(new ListViewItem(new[] { setting.name, member.FriendlyName }));
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(list);
            Controls.Add(close);
            AcceptButton = close;
        }
    }
}
