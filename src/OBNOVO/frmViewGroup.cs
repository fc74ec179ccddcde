/*
 * Builds a list by asking every module in the collection which of its settings hold the given
 * module, and adds one row per setting showing the setting and holder names. A holder that lists
 * the module in several settings gives several rows, and no holders leaves the list empty.
 */
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Lists the groups (module and setting) that hold a button, found as RemoveModule finds them (Module.GroupsHolding).</summary>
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
            foreach (Module holder in modules)
                foreach (Config setting in holder.GroupsHolding(module))
                    list.Items.Add(new ListViewItem(new[] { setting.name, holder.FriendlyName }));
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(list);
            Controls.Add(close);
            AcceptButton = close;
        }
    }
}
