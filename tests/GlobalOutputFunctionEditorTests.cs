using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    public class GlobalOutputFunctionEditorTests
    {
        /// <summary>
        /// A controller dropped on the device root (which also makes the Global Output Functions
        /// node) and a lightbar under it, then the lightbar's right-click menu opens the editor.
        /// </summary>
        private static frmConfig ConfigWithLightbar(out ModuleTreeNode lightbarNode)
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            Globals.CANLib = Globals.CANLib ?? new GALLATRO.CANLib.CANLib();
            var config = new frmConfig(null);
            config.Show();
            TreeNode root = config.tvDevice.Nodes["DeviceRoot"];
            Point at = config.tvDevice.PointToScreen(new Point(root.Bounds.X + 2, root.Bounds.Y + 2));
            config.Tree_DragDrop(config.tvDevice, new DragEventArgs(new DataObject(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(6, 0) }), 0, at.X, at.Y, DragDropEffects.All, DragDropEffects.Copy));
            Module controller = config.modules.Single(m => m.moduleType == 6);
            config.addNodeToDeviceTree(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(68, 0) }, controller.TreeNode);
            Module lightbar = config.modules.Single(m => m.moduleType == 68);
            lightbar.Settings.Single(s => s.name == "Manufacturer Code").value = "W3-5M-110CM-AAC-OA-WA-WA-WA-OA-AAC-OA-RA-OA-RA-OA-AERO";
            lightbarNode = (ModuleTreeNode)lightbar.TreeNode;
            return config;
        }

        /// <summary>Right-clicks the node and clicks "Global Output Function Editor"; step runs on each UI tick while the editor is open.</summary>
        private static void OpenEditor(frmConfig config, TreeNode node, Func<frmLightbarGUI, bool> step)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                frmLightbarGUI editor = Application.OpenForms.OfType<frmLightbarGUI>().FirstOrDefault();
                if (editor != null && !step(editor)) editor.Close();
            };
            timer.Start();
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(config.tvDevice, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 5, 5) });
            var menu = (ContextMenuStrip)typeof(frmConfig).GetField("mnuAllocate2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(config);
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Global Output Function Editor").PerformClick();
            timer.Dispose();
        }

        [Fact]
        public void AddingAFunctionThroughTheEditorAddsAType43ModuleUnderTheGOFNodeWithAUniqueName()
        {
            frmConfig config = ConfigWithLightbar(out ModuleTreeNode lightbarNode);
            int adds = 0;
            bool adding = false;
            var namePrompt = new Timer { Interval = 100 };
            // The Add button's prompt: type a name and press "Blank Global Output".
            namePrompt.Tick += (s, e) =>
            {
                Form prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Set Name");
                if (prompt == null) return;
                prompt.Controls.OfType<ComboBox>().Single().Text = "Front";
                prompt.Controls.OfType<Button>().Single(b => b.Text == "Blank Global Output").PerformClick();
            };
            namePrompt.Start();
            OpenEditor(config, lightbarNode, editor =>
            {
                if (adding) return true;
                if (adds == 2) return false;
                adding = true;
                editor.BeginInvoke(new Action(() => { editor.addButton.PerformClick(); adds++; adding = false; }));
                return true;
            });
            namePrompt.Dispose();

            var gofs = config.modules.Where(m => m.moduleType == 43).ToList();
            Assert.Equal(2, gofs.Count);
            Assert.All(gofs, m => Assert.Same(config.tvDevice.Nodes["GlobalOutputFunctions"], m.TreeNode.Parent));
            Assert.Equal(new[] { "Front", "Front 1" }, gofs.Select(m => m.FriendlyName));
            config.Close();
        }

        [Fact]
        public void ClickedLEDIsAssignedToTheSelectedFunctionAndChannelAndLitOnlyForThatChannel()
        {
            frmConfig config = ConfigWithLightbar(out ModuleTreeNode lightbarNode);
            JsonModuleTreeNode gofDefinition = new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(43, 4) };
            Module gof = config.addNodeToDeviceTree(gofDefinition, config.tvDevice.Nodes["GlobalOutputFunctions"]);
            Module led3 = config.modules.Single(m => m.moduleType == 5 && m.FriendlyName == "LED 3");
            bool? litOnB = null, litOnA = null;
            OpenEditor(config, lightbarNode, editor =>
            {
                cntrlLightbarGUI preview = Descendants(editor).OfType<cntrlLightbarGUI>().Single();
                Button Channel(string letter) => editor.splitContainerOPF.Panel2.Controls.OfType<Button>().Single(b => b.Text == letter);
                Func<bool> lit = () => ((System.Collections.Generic.List<DrawnLED>)typeof(cntrlLightbarGUI).GetField("leds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preview)).Single(l => l.CorrespondingModule == led3).Selected;
                editor.globOFlv.Items[0].Selected = true;
                Channel("B").PerformClick();
                // LED 3 is the third shape of the first row.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(preview, new object[] {
                    new MouseEventArgs(MouseButtons.Left, 1, (int)(6 + 2 * (preview.LEDWidth + 6) + preview.LEDWidth / 2), (int)(6 + preview.LEDHeight / 2), 0) });
                Channel("A").PerformClick();
                litOnA = lit();
                Channel("B").PerformClick();
                litOnB = lit();
                return false;
            });

            var assigned = Assert.Single(((globalOPFuncIDChanType)led3.Settings.Single(s => s.ID == 27).valueObject).GroupModChans);
            Assert.Same(gof, assigned.module);
            Assert.Equal(1, assigned.channel);
            Assert.Equal((false, true), (litOnA, litOnB));
            config.Close();
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
    }
}
