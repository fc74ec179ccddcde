using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Lists the groups (module and setting) that hold a button, found as RemoveModule finds them.</summary>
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
                foreach (Config setting in (holder.Configs == null ? holder.Settings : holder.Settings.Concat(holder.Configs)).Where(s =>
                    (s.typeEnum == DataTypeEnum.buttonGroup || s.typeEnum == DataTypeEnum.branelorButtonIDs) && s.valueObject is buttonGroupType g && g.GroupModules.Contains(module)))
                    list.Items.Add(new ListViewItem(new[] { setting.name, holder.FriendlyName }));
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(list);
            Controls.Add(close);
            AcceptButton = close;
        }
    }
}
