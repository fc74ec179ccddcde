/*
 * Tests the lightbar Global Output Function editor opened from the device tree's context menu.
 * WithLightbar builds a form with a controller and a lightbar on its own STA thread and passes the
 * lightbar's node to the test body. OpenEditor opens the editor through a simulated right click
 * and runs a step on each timer tick until the step returns false, which closes the editor and
 * lets the menu click return. Separate timers fill in the "Set Name" prompts the editor raises,
 * and each test checks the results in the modules' settings afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    public class GlobalOutputFunctionEditorTests
    {
        /// <summary>
        /// On its own STA thread (so the forms' synchronization context stays off the test thread):
        /// a controller dropped on the device root, which also makes the Global Output Functions
        /// node, and a lightbar under it. The form is closed whatever the body does.
        /// </summary>
        private static void WithLightbar(Action<frmConfig, ModuleTreeNode> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                frmConfig config = null;
                try
                {
                    ShippedDefinitions.New(6, 0, new ModuleCollection());
                    // Loaded once, as at the program's start; each frmMain made by other tests loads the list again.
                    TextAsset.textAsset.Clear();
                    TextAsset.LoadAssetList();
                    Globals.CANLib = Globals.CANLib ?? new GALLATRO.CANLib.CANLib();
                    config = new frmConfig(null);
                    config.Show();
                    TreeNode root = config.tvDevice.Nodes["DeviceRoot"];
                    // The drop point is two pixels inside the root's top-left corner, converted to
                    // screen coordinates as DragEventArgs carries them.
                    Point at = config.tvDevice.PointToScreen(new Point(root.Bounds.X + 2, root.Bounds.Y + 2));
                    config.Tree_DragDrop(config.tvDevice, new DragEventArgs(new DataObject(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(6, 0) }), 0, at.X, at.Y, DragDropEffects.All, DragDropEffects.Copy));
                    Module controller = config.modules.Single(m => m.moduleType == 6);
                    // The lightbar is added directly under the controller rather than dropped.
                    config.addNodeToDeviceTree(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(68, 0) }, controller.TreeNode);
                    Module lightbar = config.modules.Single(m => m.moduleType == 68);
                    lightbar.Settings.Single(s => s.name == "Manufacturer Code").value = "W3-5M-110CM-AAC-OA-WA-WA-WA-OA-AAC-OA-RA-OA-RA-OA-AERO";
                    body(config, (ModuleTreeNode)lightbar.TreeNode);
                }
                catch (Exception e) { error = e; }
                finally { config?.Close(); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The join has no time limit, unlike DeviceTreeTests.OnForm, so an unanswered modal
            // window hangs the test.
            thread.Join();
            // Only the message is carried over; the original exception stays attached as the inner
            // exception.
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>Right-clicks the node and clicks "Global Output Function Editor"; step runs on each UI tick while the editor is open.</summary>
        private static void OpenEditor(frmConfig config, TreeNode node, Func<frmLightbarGUI, bool> step)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            Exception failure = null;
            timer.Tick += (s, e) =>
            {
                frmLightbarGUI editor = Application.OpenForms.OfType<frmLightbarGUI>().FirstOrDefault();
                // Ticks that fire before the editor opens do nothing.
                if (editor == null) return;
                bool more;
                // Kept here: one escaping the editor would end in frmConfig's "Invalid Manufacturer Code." box.
                try { more = step(editor); } catch (Exception x) { failure = x; more = false; }
                // A false result or a failure closes the editor, which ends its modal loop.
                if (!more) editor.Close();
            };
            timer.Start();
            // Raises the tree's NodeMouseClick with a right button, the path through which
            // frmConfig builds its context menu.
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(config.tvDevice, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 5, 5) });
            var menu = (ContextMenuStrip)typeof(frmConfig).GetField("mnuAllocate2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(config);
            // The click returns only after the editor closes, because every step runs inside it;
            // only then is the timer disposed and any stored failure rethrown.
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Global Output Function Editor").PerformClick();
            timer.Dispose();
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        [Fact]
        public void AddingAFunctionThroughTheEditorAddsAType43ModuleUnderTheGOFNodeWithAUniqueName() => WithLightbar((config, lightbarNode) =>
        {
            int adds = 0;
            // This flag is set while Add runs. The Add click doesn't return while its name prompt
            // is open, and the editor timer keeps ticking meanwhile, so ticks in that span must
            // not press Add again.
            bool adding = false;
            var answered = new System.Collections.Generic.HashSet<Form>();
            var namePrompt = new System.Windows.Forms.Timer { Interval = 100 };
            // The Add button's prompt: type a name and press "Blank Global Output".
            namePrompt.Tick += (s, e) =>
            {
                // HashSet.Add is true only the first time a form is seen, so each prompt is filled
                // once even though the timer keeps ticking until the prompt closes.
                Form prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Set Name" && answered.Add(f));
                if (prompt == null) return;
                prompt.Controls.OfType<ComboBox>().Single().Text = "Front";
                prompt.Controls.OfType<Button>().Single(b => b.Text == "Blank Global Output").PerformClick();
            };
            namePrompt.Start();
            OpenEditor(config, lightbarNode, editor =>
            {
                if (adding) return true;
                // After two adds the step returns false, which closes the editor.
                if (adds == 2) return false;
                adding = true;
                editor.addButton.PerformClick();
                adds++;
                adding = false;
                return true;
            });
            namePrompt.Dispose();

            var gofs = config.modules.Where(m => m.moduleType == 43).ToList();
            Assert.Equal(2, gofs.Count);
            Assert.All(gofs, m => Assert.Same(config.tvDevice.Nodes["GlobalOutputFunctions"], m.TreeNode.Parent));
            // The second function asked for the same name gets a numeric suffix: "Front", then
            // "Front 1".
            Assert.Equal(new[] { "Front", "Front 1" }, gofs.Select(m => m.FriendlyName));
        });

        [Fact]
        public void ClickedLEDIsAssignedToTheSelectedFunctionAndChannelAndLitOnlyForThatChannel() => WithLightbar((config, lightbarNode) =>
        {
            // This is mode 4 of type 43, added under the Global Output Functions node.
            JsonModuleTreeNode gofDefinition = new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(43, 4) };
            Module gof = config.addNodeToDeviceTree(gofDefinition, config.tvDevice.Nodes["GlobalOutputFunctions"]);
            Module led3 = config.modules.Single(m => m.moduleType == 5 && m.FriendlyName == "LED 3");
            bool? litOnB = null, litOnA = null;
            OpenEditor(config, lightbarNode, editor =>
            {
                cntrlLightbarGUI preview = Descendants(editor).OfType<cntrlLightbarGUI>().Single();
                Button Channel(string letter) => editor.splitContainerOPF.Panel2.Controls.OfType<Button>().Single(b => b.Text == letter);
                // Reads the preview's private list of drawn LEDs and reports whether LED 3's shape
                // is selected.
                Func<bool> lit = () => ((System.Collections.Generic.List<DrawnLED>)typeof(cntrlLightbarGUI).GetField("leds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preview)).Single(l => l.CorrespondingModule == led3).Selected;
                // Selects the first function in the editor's list, then channel B. The click
                // position below works out as x = 6 + 2 × (LEDWidth + 6) + LEDWidth / 2; for
                // LEDWidth 20 that is 6 + 52 + 10 = 68.
                editor.globOFlv.Items[0].Selected = true;
                Channel("B").PerformClick();
                // LED 3 is the third shape of the first row.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(preview, new object[] {
                    new MouseEventArgs(MouseButtons.Left, 1, (int)(6 + 2 * (preview.LEDWidth + 6) + preview.LEDWidth / 2), (int)(6 + preview.LEDHeight / 2), 0) });
                // Switching to A and then back to B samples the highlight once for each channel.
                Channel("A").PerformClick();
                litOnA = lit();
                Channel("B").PerformClick();
                litOnB = lit();
                return false;
            });

            // Setting ID 27 holds LED 3's function assignments. Exactly one must exist: to this
            // function on channel 1, which the duplicate test prints as B.
            var assigned = Assert.Single(((globalOPFuncIDChanType)led3.Settings.Single(s => s.ID == 27).valueObject).GroupModChans);
            Assert.Same(gof, assigned.module);
            Assert.Equal(1, assigned.channel);
            // LED 3 must be lit only while channel B is shown.
            Assert.Equal((false, true), (litOnA, litOnB));
        });

        [Fact]
        public void DuplicatedFunctionGetsCopiesOfTheLEDAssignmentsAndTheOriginalKeepsThem() => WithLightbar((config, lightbarNode) =>
        {
            Module gof = config.addNodeToDeviceTree(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(43, 4) }, config.tvDevice.Nodes["GlobalOutputFunctions"]);
            Config led3 = config.modules.Single(m => m.moduleType == 5 && m.FriendlyName == "LED 3").Settings.Single(s => s.ID == 27);
            // LED 3 starts out assigned to the function on channel 1.
            led3.valueObject = new globalOPFuncIDChanType(new[] { new globalOPFuncIDChanType.opFuncModChan { module = gof, channel = 1 } });
            var namePrompt = new System.Windows.Forms.Timer { Interval = 100 };
            // The Duplicate item's prompt: type a name and press OK.
            namePrompt.Tick += (s, e) =>
            {
                // Unlike the Add test, prompts are matched by being visible rather than tracked in
                // a set.
                Form prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Set Name" && f.Visible);
                if (prompt == null) return;
                prompt.Controls.OfType<TextBox>().Single().Text = "Rear";
                prompt.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            namePrompt.Start();
            bool duplicating = false;
            OpenEditor(config, lightbarNode, editor =>
            {
                // The Duplicate handler doesn't return while its prompt is open and the timer
                // keeps ticking, so this guard stops a second duplicate.
                if (duplicating) return true;
                duplicating = true;
                // Calls the Duplicate handler directly with a menu item whose target is the
                // function's node.
                editor.ToolStripMenuItem_Duplicate_Click(new TreeNodeToolStripMenuItem { Target = gof.TreeNode, Text = "Duplicate" }, EventArgs.Empty);
                return false;
            });
            namePrompt.Dispose();

            var assigned = ((globalOPFuncIDChanType)led3.valueObject).GroupModChans;
            // Channel numbers print as letters, 0 as A and 1 as B. The original keeps its B
            // assignment, and the copy "Rear" gets its own.
            Assert.Equal(new[] { gof.FriendlyName + " B", "Rear B" }, assigned.Select(a => a.module.FriendlyName + " " + (char)('A' + a.channel)));
        });

        /// <summary>
        /// Returns every control nested in c, each followed by its own descendants, depth first.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
    }
}
