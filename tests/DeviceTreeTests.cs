/*
 * Drives the configuration form's device tree the way a user would, without real input. Each test
 * runs its body on a fresh frmConfig on a dedicated STA thread and calls the form's drop,
 * context-menu and key handlers directly. Any modal window it expects is answered by a WinForms
 * timer that polls Application.OpenForms. OnForm resets the shipped definitions and undo history
 * before each form and keeps one CANLib across tests; Configuration.addresses and the clipboard
 * are process-wide too. A modal window blocks the body, so every answer must be scheduled before
 * the action that opens it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>
    /// frmConfig built as frmMain.LoadFrmConfig builds it; the device tree is changed through the
    /// handlers its drag and drop, context menu and keys call.
    /// </summary>
    [Collection("WinForms")] // one form test class at a time: they look for each other's windows in OpenForms
    public class DeviceTreeTests
    {
        /// <summary>
        /// The body runs on a new STA thread because WinForms controls and the clipboard need a
        /// single-threaded apartment. Any exception is captured there and rethrown on the test
        /// thread, with the inner exception's full text in the message so its stack survives.
        /// </summary>
        internal static void OnForm(Action<frmConfig> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    ShippedDefinitions.New(6, 0, new ModuleCollection());
                    // Undo history is cleared so that a Ctrl+Z in one test can't undo another
                    // test's steps.
                    UndoRedoManager.Clear();
                    // The CANLib is created once and reused by every later form.
                    Globals.CANLib = Globals.CANLib ?? new GALLATRO.CANLib.CANLib();
                    using (var form = new frmConfig(null, ""))
                    {
                        form.Show();
                        // This pumps the messages queued by Show, so the tree is laid out before
                        // the body reads node bounds.
                        Application.DoEvents();
                        body(form);
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // The thread runs in the background, so a thread still stuck in a modal loop after a
            // timeout doesn't keep the test process alive.
            thread.IsBackground = true;
            thread.Start();
            // A body blocked by an unanswered modal window never returns, so the join gives up
            // after one minute.
            if (!thread.Join(TimeSpan.FromMinutes(1)))
                throw new TimeoutException("A modal window stayed open");
            if (error != null) throw new Exception(error.ToString(), error);
        }

        /// <summary>
        /// Finds an instance method by name, public or not, and invokes it. An overloaded name
        /// makes GetMethod throw AmbiguousMatchException, and exceptions thrown by the method
        /// arrive wrapped in TargetInvocationException.
        /// </summary>
        static T Call<T>(frmConfig form, string name, params object[] args) =>
            (T)typeof(frmConfig).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(form, args);

        /// <summary>Drops a palette definition on a device tree node as Tree_DragDrop receives it.</summary>
        internal static void Drop(frmConfig form, int type, int mode, TreeNode target) =>
            Drop(form, new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(type, mode) }, target);

        /// <summary>
        /// Drops a palette or device tree node on a device tree node, by default on its middle; a
        /// drop on its top or bottom third places the dragged node before or after it.
        /// </summary>
        static void Drop(frmConfig form, TreeNode dragged, TreeNode target, double height = 0.5)
        {
            // Scrolls the node into view so that its bounds lie inside the tree's visible area.
            target.EnsureVisible();
            // DragEventArgs carries screen coordinates, so the client point is converted. The
            // point is centred horizontally and placed at the given fraction of the node's height.
            // For example, a node at Y = 32 with height 16 and height 0.9 gives client Y = 32 + 14
            // = 46.
            var at = form.tvDevice.PointToScreen(new System.Drawing.Point(target.Bounds.X + target.Bounds.Width / 2, target.Bounds.Y + (int)(target.Bounds.Height * height)));
            // The dragged node travels inside a DataObject, with Copy as both the allowed and the
            // current effect.
            form.Tree_DragDrop(form.tvDevice, new DragEventArgs(new DataObject(dragged), 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        static Module Controller(frmConfig form)
        {
            // The Single call below throws unless exactly one type-6 module exists after the drop.
            Drop(form, 6, 0, form.tvDevice.Nodes["DeviceRoot"]);
            return form.modules.Single(m => m.moduleType == 6);
        }

        [Fact]
        public void ModuleDroppedOnTheControllerIsAddedUnderIt()
        {
            OnForm(form =>
            {
                Module controller = Controller(form);
                // The new controller already holds two type-3 children, so the drop must make a
                // third.
                Assert.Equal(2, controller.Children.Count(m => m.moduleType == 3));

                Drop(form, 3, 0, controller.TreeNode);

                // The added module is appended last among its siblings of that type.
                Module added = controller.Children.Last(m => m.moduleType == 3);
                Assert.Equal(3, controller.Children.Count(m => m.moduleType == 3));
                Assert.Same(controller.TreeNode, added.TreeNode.Parent);
                Assert.Contains(added, form.modules);
            });
        }
    
        /// <summary>Builds the node's context menu as a right click does and clicks the item on the given path.</summary>
        internal static void Menu(frmConfig form, TreeNode node, params string[] path)
        {
            // Builds the menu for the node at coordinates 0, 0, which fills the private
            // mnuAllocate2 strip that is read back on the next line.
            Call<object>(form, "BuildContextMenu", node, 0, 0);
            var menu = (ContextMenuStrip)typeof(frmConfig).GetField("mnuAllocate2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            ToolStripItemCollection items = menu.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                // Each path step must match exactly one item's Text. When none matches, the
                // exception lists every item text at that level joined with "|", which shows what
                // was offered.
                item = items.OfType<ToolStripMenuItem>().SingleOrDefault(i => i.Text == text) ?? throw new Exception(string.Join("|", items.OfType<ToolStripItem>().Select(i => i.Text)));
                items = item.DropDownItems;
            }
            menu.Close();
            // The path needs at least one entry, or item stays null. The last item matched is
            // clicked after the strip is closed.
            item.PerformClick();
        }

        /// <summary>Presses a button of the next message box from a timer, as the user would.</summary>
        static void Answer(string button)
        {
            // The timer polls every 100 ms. A WinForms timer still ticks inside a modal window's
            // message loop, so it can press the button while the caller is blocked in the call
            // that opened the window.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Accelerator ampersands are stripped, so "&Yes" matches "Yes", and the first
                // matching button among all open forms is pressed.
                Button b = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(x => x.Text.Replace("&", "") == button);
                if (b == null) return;
                // The timer stops before clicking, so each call to Answer handles only one window.
                timer.Stop();
                b.PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Throws unless exactly one child node has this text.
        /// </summary>
        static TreeNode Node(TreeNode parent, string text) => parent.Nodes.Cast<TreeNode>().Single(n => n.Text == text);

        [Fact]
        public void ConvertedControllerDropsItsLightbarWithItsLedsFromTreeSaveAndOpen()
        {
            // The GUID gives a fresh name of 32 hex digits on each run, so a run never reopens an
            // old file.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "converted-" + Guid.NewGuid().ToString("N") + ".wcf");
            var captions = new System.Collections.Generic.List<string>();
            SaveTests.WithForm(DialogResult.OK, captions, form =>
            {
                Module controller = Controller(form);
                Drop(form, 68, 0, controller.TreeNode);
                Module lightbar = controller.Children.Single(m => m.moduleType == 68);
                // Converts the controller to the chosen model through its context menu; the
                // lightbar dropped just before must go with it.
                Menu(form, controller.TreeNode, "Convert Controller", "BRANELOR-NX 16");

                Assert.DoesNotContain(lightbar, controller.Children);
                // Neither the lightbar nor any module whose parent it was may remain in the form's
                // list.
                Assert.DoesNotContain(form.modules, m => m == lightbar || m.ParentModule == lightbar);
                // Takes a snapshot of every module as "name < parent name" after the conversion; a
                // root module with no parent ends in "< ".
                var tree = form.modules.Select(m => m.FriendlyName + " < " + m.ParentModule?.FriendlyName).ToList();
                form.fileName = path;
                form.Save();
                // The form is cleared and reloaded from the file just saved, and the reopened tree
                // must match the snapshot in content and order.
                form.ResetVariables();
                form.LoadConfigFile(path);
                Assert.Equal(tree, form.modules.Select(m => m.FriendlyName + " < " + m.ParentModule?.FriendlyName));
            });
            Assert.Equal(new[] { "Conversion Complete" }, captions);
        }

        [Fact]
        public void CopyThenPasteMakesASecondModuleWithAUniqueName()
        {
            OnForm(form =>
            {
                Controller(form);
                Module area = form.modules.Single(m => m.moduleClassNum == ModuleClassEnum.Area);
                Drop(form, 3, 0, area.TreeNode);
                Module input = area.Children.Single();

                Menu(form, input.TreeNode, "Copy");
                // Copy puts the module on the clipboard as JSON text, and this check looks for its
                // type field.
                Assert.Contains("\"moduleType\": 3", Clipboard.GetText());
                // Pasting onto the area, not onto the copied module, adds a sibling there.
                Menu(form, area.TreeNode, "Paste");

                Assert.Equal(2, area.Children.Count());
                Module pasted = area.Children.Last();
                Assert.Equal(3, pasted.moduleType);
                Assert.NotEqual(input.FriendlyName, pasted.FriendlyName);
                Assert.Same(area.TreeNode, pasted.TreeNode.Parent);
            });
        }

        [Fact]
        public void RemovedModuleComesBackOnUndo()
        {
            OnForm(form =>
            {
                Controller(form);
                Module area = form.modules.Single(m => m.moduleClassNum == ModuleClassEnum.Area);
                Drop(form, 3, 0, area.TreeNode);
                // There are two inputs, so the restored one must return to its own place (first)
                // rather than being appended.
                Drop(form, 3, 0, area.TreeNode);
                Module input = area.Children.First();

                // The answer is queued before Remove because Remove's confirmation box would
                // otherwise block the body.
                Answer("Yes");
                Menu(form, input.TreeNode, "Remove");
                Assert.DoesNotContain(input, form.modules);
                // The removed module's tree node is detached but kept, and undo reattaches that
                // same node.
                Assert.Null(input.TreeNode.Parent);

                // Ctrl+Z is sent straight to the form's private key handler.
                Call<object>(form, "MainForm_KeyDown", form, new KeyEventArgs(Keys.Control | Keys.Z));

                Assert.Contains(input, form.modules);
                Assert.Same(area, input.ParentModule);
                Assert.Same(area.TreeNode, input.TreeNode.Parent);
                Assert.Equal(0, input.TreeNode.Index);
            });
        }

        [Fact]
        public void ConnectionFromAnInputToAnOutputIsListedUnderTheOutput()
        {
            OnForm(form =>
            {
                Module controller = Controller(form);
                // The path is Output Trigger, under Output 1, under Outputs, under the controller.
                TreeNode trigger = Node(Node(Node(controller.TreeNode, "Outputs"), "Output 1"), "Output Trigger");

                // The producer is picked from the trigger's own menu: Front Panel, then Inputs,
                // Input 2 and its Input Active setting.
                Menu(form, trigger, "Front Panel", "Inputs", "Input 2", "Input Active");

                var link = Assert.IsType<ConnectionTreeNode>(trigger.Nodes.Cast<TreeNode>().Single());
                Assert.Equal("Input 2", link.Connection.producer.parentModule.FriendlyName);
                // The connection lives in the shared Configuration.addresses list, besides being
                // shown under the trigger.
                Assert.Same(Configuration.addresses, link.Connection.Parent);
            });
        }

        [Fact]
        public void InputDroppedOnAnOutputLinksItsOneConnectionWithoutAsking()
        {
            OnForm(form =>
            {
                Module controller = Controller(form);
                Module input = controller.Children.First(m => m.moduleType == 3), output = controller.Children.First(m => m.moduleType == 5);

                // No answer is queued, so a question at this point would block until OnForm's
                // timeout.
                Drop(form, input.TreeNode, output.TreeNode);

                var link = Assert.IsType<ConnectionTreeNode>(Node(output.TreeNode, "Output Trigger").Nodes.Cast<TreeNode>().Single());
                Assert.Same(input.Configs.Single(c => c.name == "Input Active"), link.Connection.producer);
            });
        }

        [Fact]
        public void DragsWithinAParentReorderModulesConnectionsAndLimitedButtonsAsDropped()
        {
            OnForm(form =>
            {
                Module controller = Controller(form);
                Module[] inputs = controller.Children.Where(m => m.moduleType == 3).ToArray();
                Func<TreeNode, string[]> texts = node => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

                // Dropped after itself, the second input stays second.
                Drop(form, inputs[1].TreeNode, inputs[1].TreeNode, 0.9);
                Assert.Equal(new[] { "Input 1", "Input 2" }, texts(inputs[0].TreeNode.Parent));

                // The first link dropped before the second stays first, in the tree and in the links.
                Module output = controller.Children.First(m => m.moduleType == 5);
                // Input 2 is linked first and Input 1 second, so the trigger's links start in that
                // order.
                Drop(form, inputs[1].TreeNode, output.TreeNode);
                Drop(form, inputs[0].TreeNode, output.TreeNode);
                var trigger = (ConsumerTreeNode)Node(output.TreeNode, "Output Trigger");
                // A height of 0.1 falls in the top third of the target, which places link 0 before
                // link 1, where it already is.
                Drop(form, trigger.Nodes[0], trigger.Nodes[1], 0.1);
                Assert.Equal(new[] { "Input 2", "Input 1" }, trigger.Nodes.Cast<ConnectionTreeNode>().Select(n => n.Connection.producer.parentModule.FriendlyName));
                // The shared address list, filtered to this trigger's consumer, must keep the same
                // order as the tree.
                Assert.Equal(new[] { "Input 2", "Input 1" }, Configuration.addresses.Where(a => a.consumer == trigger.Consumer).Select(a => a.producer.parentModule.FriendlyName));

                // A PTS holds exactly four buttons; moving one past the next within the PTS is allowed.
                Drop(form, 87, 0, form.tvDevice.Nodes["DeviceRoot"]);
                // The PTS dropped on the device root brings its type-26 buttons with it.
                Module[] keys = form.modules.Where(m => m.moduleType == 26).ToArray();
                // A box with an OK button is expected during the next drop, and this dismisses it.
                Answer("OK");
                // keys[0] is dropped low on keys[1], so it lands after it, giving the order 1, 0,
                // 2, 3.
                Drop(form, keys[0].TreeNode, keys[1].TreeNode, 0.9);
                Assert.Equal(new[] { keys[1], keys[0], keys[2], keys[3] }, keys[0].ParentModule.Children.Where(m => m.moduleType == 26));
            });
        }

        [Fact]
        public void ViewGroupListsTheGroupsThatHoldTheKey()
        {
            OnForm(form =>
            {
                Controller(form);
                Drop(form, 87, 0, form.tvDevice.Nodes["DeviceRoot"]);
                Module[] keys = form.modules.Where(m => m.moduleType == 26).ToArray();
                foreach (Module holder in keys.Skip(1).Take(2))
                    holder.Settings.Single(s => s.name == "Interlocked Buttons").valueObject = new buttonGroupType(new[] { keys[0] });
                string[] rows = null;
                // The view is modal: this timer waits for it, reads each row as "second column:
                // first column" and closes it, which lets the menu click return.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    Form view = Application.OpenForms.OfType<frmViewGroup>().FirstOrDefault();
                    if (view == null) return;
                    timer.Stop();
                    rows = view.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + ": " + i.Text).ToArray();
                    view.Close();
                };
                timer.Start();

                // If the view never opens, rows stays null and the comparison below fails.
                Menu(form, keys[0].TreeNode, "View Group");

                // The rows must name the two holders, each with the setting that holds keys[0].
                Assert.Equal(keys.Skip(1).Take(2).Select(k => k.FriendlyName + ": Interlocked Buttons"), rows);
            });
        }
    

        [Fact]
        public void StandbyT4PageAddedThroughTheMenuTakesTheNextBankNumberAndTheChosenView()
        {
            OnForm(form =>
            {
                Controller(form);
                // The standby module goes under the single type-11 module.
                Drop(form, 44, 0, form.modules.Single(m => m.moduleType == 11).TreeNode);
                Module standby = form.modules.Single(m => m.moduleType == 44);
                // The timer answers every page dialog, not just the first, by picking the list's
                // first entry and pressing the dialog's only button. It keeps running across both
                // menu clicks and is stopped after them.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    frmStandbyT4Page page = Application.OpenForms.OfType<frmStandbyT4Page>().FirstOrDefault();
                    if (page == null) return;
                    page.Controls.OfType<ListBox>().Single().SelectedIndex = 0;
                    page.Controls.OfType<Button>().Single().PerformClick();
                };
                timer.Start();
                Menu(form, standby.TreeNode, "Add Standby T4 Page Page");
                Menu(form, standby.TreeNode, "Add Standby T4 Page Page");
                timer.Stop();

                // Setting 1 counts up per page, 1 then 2, while setting 2 holds the chosen view
                // and is the same on both pages.
                Assert.Equal(new[] { "1", "2" }, standby.Children.Select(p => p.Settings.Single(x => x.ID == 1).value));
                Assert.All(standby.Children, p => Assert.Equal("1", p.Settings.Single(x => x.ID == 2).value));
            });
        }
    

        [Fact]
        public void AddModuleToCollectionMovesItThereWithoutAPts()
        {
            OnForm(form =>
            {
                Controller(form);
                Module area = form.modules.Single(m => m.moduleType == 11);
                // The collection is placed in the area before the input that will move into it.
                Drop(form, 37, 0, area.TreeNode);
                Drop(form, 3, 0, area.TreeNode);
                Module input = area.Children.Single(m => m.moduleType == 3);

                // The submenu under "Add module to collection" lists the target collections by
                // name.
                Menu(form, input.TreeNode, "Add module to collection", "Collection");

                Module collection = form.modules.Single(m => m.moduleType == 37);
                Assert.Same(collection, input.ParentModule);
                Assert.Same(collection.TreeNode, input.TreeNode.Parent);
            });
        }

        [Fact]
        public void RootModulesOpenOnceUnderTheRootTheyWereAddedTo()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "roots-" + Guid.NewGuid().ToString("N") + ".wcf");
            OnForm(form =>
            {
                Controller(form);
                // One module goes under the device root and one, type 43 mode 3, under Global
                // Output Functions.
                Drop(form, 24, 0, form.tvDevice.Nodes["DeviceRoot"]);
                Drop(form, 43, 3, form.tvDevice.Nodes["GlobalOutputFunctions"]);
                form.fileName = path;
                form.Save();
                form.ResetVariables();
                // After reloading, each root must list its own modules once, and no module may
                // appear under a root it wasn't added to.
                form.LoadConfigFile(path);

                Func<string, string[]> under = root => form.tvDevice.Nodes[root].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                Assert.Equal(new[] { "Front Panel", "Node" }, under("DeviceRoot"));
                Assert.Equal(new[] { "Area" }, under("ConfigRoot"));
                Assert.Equal(new[] { "Local Function" }, under("GlobalOutputFunctions"));
            });
        }
    }
}
