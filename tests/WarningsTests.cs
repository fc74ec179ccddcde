/*
 * Builds a module tree in a configuration form from the shipped definitions and sets a few
 * settings and connections. It then runs GenerateWarnings and compares every row of the Warnings
 * tab, in order, with an expected list. Module types are added with DeviceTreeTests.Drop under a
 * chosen tree node, and connections are made with DeviceTreeTests.Menu along a menu path.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>The Warnings tab, filled by frmConfig.GenerateWarnings, for modules added from the shipped definitions.</summary>
    [Collection("WinForms")]
    public class WarningsTests
    {
        /// <summary>
        /// Single throws if the module has no setting with that name, or has more than one.
        /// </summary>
        static Config S(Module m, string name) => m.Settings.Single(s => s.name == name);

        [Fact]
        public void EachWarningRuleReportsItsModules()
        {
            DeviceTreeTests.OnForm(form =>
            {
                TreeNode root = form.tvDevice.Nodes["DeviceRoot"];
                DeviceTreeTests.Drop(form, 6, 0, root);
                // Found only after the first drop, and Single requires that exactly one module of
                // type 11 exists then.
                Module area = form.modules.Single(m => m.moduleType == 11);
                foreach (int type in new[] { 24, 84 })
                    DeviceTreeTests.Drop(form, type, 0, root);
                Module node = form.modules.Single(m => m.moduleType == 24);
                // Repeating a type adds two modules of it; the expected rows report such pairs as
                // a name and the same name with 2.
                foreach (int type in new[] { 21, 21, 76, 76 })
                    DeviceTreeTests.Drop(form, type, 0, node.TreeNode);
                foreach (int type in new[] { 27, 27 })
                    DeviceTreeTests.Drop(form, type, 0, area.TreeNode);

                // First takes only the first of the two; the other keeps its default settings.
                Module handset = node.Children.First(m => m.moduleType == 76);
                S(handset, "Uses Groups").value = "1";
                TreeNode clear = handset.TreeNode.Nodes.OfType<ConsumerTreeNode>().Single(n => n.Consumer.name == "Button Clear");
                // Connects the same consumer to two inputs, and with Uses Groups set to "1" this
                // gives the Clear/Groups Conflict row.
                DeviceTreeTests.Menu(form, clear, "Front Panel", "Inputs", "Input 1", "Input Active");
                DeviceTreeTests.Menu(form, clear, "Front Panel", "Inputs", "Input 2", "Input Active");
                Module pts24 = form.modules.Single(m => m.moduleType == 84);
                // Three outputs at 300 each add up to the 90.0A total in the expected row, which
                // is above its 70.0A maximum.
                foreach (Module output in pts24.Children.Where(m => m.FriendlyName == "Output A" || m.FriendlyName == "Output D" || m.FriendlyName == "Output F"))
                    S(output, "Current Limit").value = "300";

                // Run once, after every change, so the rows reflect the finished tree.
                form.GenerateWarnings();

                // tabWarnings is a non-public field, and the tab must hold exactly one ListView.
                var tab = (TabPage)typeof(frmConfig).GetField("tabWarnings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // Each row joins all sub-item texts with " | ": category, then module, then
                // message.
                string[] rows = tab.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
                // Arrays are compared element by element, so both the order of the rules and the
                // order within a rule matter. The CAN conflict appears once from each module of
                // the pair.
                Assert.Equal(new[]
                {
                    "Connection | Handset | Not connected to a producer but has consumers",
                    "Connection | Handset 2 | No consumers and producers connected",
                    "Connection | Virtual CAN | No consumers and producers connected",
                    "Connection | Virtual CAN 2 | No consumers and producers connected",
                    "Configuration | Node | No Button Groups added. Please add at least one Button Group",
                    "Clear/Groups Conflict | Handset | Button has 'Button Clear' connected but also uses Groups. Groups must be cleared separately, otherwise buttons will remain ON.",
                    "Configuration | Tele Device | No Tele device exists but 2 modules exist. Please add Tele device",
                    "Address Conflict | Multiple Handsets | Handsets have duplicate address 0: Handset, Handset 2. Fix before downloading",
                    "CAN Conflict | Virtual CAN, Virtual CAN 2 | Modules cannot be on the same CAN Port",
                    "CAN Conflict | Virtual CAN 2, Virtual CAN | Modules cannot be on the same CAN Port",
                    "CAN Allocation | Virtual CAN | Virtual CAN requires CAN port allocation. Please assign a CAN interface in module settings.",
                    "CAN Allocation | Virtual CAN 2 | Virtual CAN requires CAN port allocation. Please assign a CAN interface in module settings.",
                    "Current Exceeded | Anderson 1 (A, D, F) | Total current limit (90.0A) exceeds Anderson connector maximum (70.0A). Note: Siren can use up to 18A. Outputs: Output A, Output D, Output F",
                }, rows);
            });
        }
    }
}
