/*
 * Lists every module of one type, other than the setting's own parent, as a checkbox. A box is
 * ticked when its module is already in the setting's value. The setting's type decides both how
 * the current members are read and which module type is offered. Save then turns the ticked items
 * back into a value object and closes with OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Picks the members of a button group (PTS buttons or handset keys) or of a global output function list
    /// (global output function modules). OK stores the ticked modules in the setting as a new value
    /// object.
    /// </summary>
    public class frmGroupEdit : Form
    {
        private readonly Config setting;
        private readonly ModuleCollection modules;
        private readonly CheckedListBox lstModules = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public frmGroupEdit(Config setting, ModuleCollection modules)
        {
            this.setting = setting;
            this.modules = modules;
            Text = "Group Edit - " + setting.name;
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(400, 420);

            bool opFunc = setting.typeEnum == DataTypeEnum.globalOPFuncIDs;
            // valueObject must already hold the type that matches typeEnum, or the cast throws.
            IEnumerable<Module> members = opFunc ? ((globalOPFuncIDType)setting.valueObject).GetGlobalOPFunc() : ((buttonGroupType)setting.valueObject).GetGroups();
            // A buttonGroup holds the PTS buttons its screen draws; branelorButtonIDs the handset keys.
            int type = opFunc ? (int)GALLATROModuleId.SOURCES : setting.typeEnum == DataTypeEnum.branelorButtonIDs ? (int)ModuleTypeEnum.mod_button : (int)GALLATROModuleId.BUTTONS;
            foreach (Module module in modules.Where(m => m.moduleType == type && m != setting.parentModule))
            {
                lstModules.Items.Add(new ModuleItem(module), members.Contains(module));
            }

            // OK has no DialogResult of its own. Save sets OK only after the value is stored.
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Save();
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(lstModules);
            Controls.Add(ok);
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        private void Save()
        {
            List<Module> ticked = lstModules.CheckedItems.Cast<ModuleItem>().Select(x => x.Module).ToList();
            if (setting.typeEnum == DataTypeEnum.globalOPFuncIDs)
            {
                // The output function list is rebuilt from the ticked modules' IDs, narrowed to
                // ushort, and the module collection is passed along with them.
                setting.valueObject = new globalOPFuncIDType(ticked.Select(m => (ushort)m.ID).ToArray(), modules);
            }
            else
            {
                // SetGroups is called on the result of Clone rather than on the current value, and
                // that result then replaces valueObject.
                var group = (buttonGroupType)setting.valueObject.Clone();
                group.SetGroups(ticked);
                setting.valueObject = group;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Wraps a module so the list shows its FriendlyName through ToString, while Save can still
        /// reach the module itself.
        /// </summary>
        private class ModuleItem
        {
            public ModuleItem(Module module) { Module = module; }
            public Module Module { get; }
            public override string ToString() => Module.FriendlyName;
        }
    }
}
