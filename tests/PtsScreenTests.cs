/*
 * Tests the PTS screen editor in frmConfig's GraphicBox: button groups chosen in the grid editor,
 * save and open round trips, icon image items, z-order in hit testing, and snapping on drag and
 * resize with undo. Small helpers reach private members by reflection: Field reads a field, Mouse
 * calls a GraphicBox mouse handler with a left-button event, and Painted repaints and reads a
 * button's rectangle from the static controlRectangles. Most tests run inside SaveTests.WithForm.
 * The drag test builds its own form on an STA thread so it can use the undo stack from that
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>frmConfig's statics and the undo stack are shared, so this runs alone, after the parallel tests.</summary>
    [CollectionDefinition(nameof(PtsScreenTests), DisableParallelization = true)]
    public class PtsScreenCollection { }

    /// <summary>The PTS screen in frmConfig's GraphicBox, edited through its own mouse handlers.</summary>
    [Collection(nameof(PtsScreenTests))]
    public class PtsScreenTests
    {
        /// <summary>
        /// GetField returns null for an unknown name, so a wrong name ends in a
        /// NullReferenceException.
        /// </summary>
        static T Field<T>(frmConfig form, string name) => (T)typeof(frmConfig).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// at is in GraphicBox client pixels, and the sender is the picture box, as in a real
        /// event.
        /// </summary>
        static void Mouse(frmConfig form, string handler, Point at) =>
            typeof(frmConfig).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { Field<PictureBox>(form, "GraphicBox"), new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });

        static Module Add(frmConfig form, int type, TreeNode target) =>
            form.addNodeToDeviceTree(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(type, 0) }, target);

        /// <summary>
        /// Settings 18–21 as strings, in the order X, Y, width, height.
        /// </summary>
        static string[] Bounds(Module button) => new[] { 18, 19, 20, 21 }.Select(id => button.Settings.Single(s => s.ID == id).value).ToArray();

        /// <summary>
        /// Refresh paints at once, which refills controlRectangles; Single expects exactly one
        /// rectangle for the button.
        /// </summary>
        static Rectangle Painted(frmConfig form, Module button)
        {
            Field<PictureBox>(form, "GraphicBox").Refresh();
            return frmConfig.controlRectangles.Single(r => r.buttonModule == button).rect;
        }

        /// <summary>A controller and a PTS dropped on the Controller root, two buttons added to the PTS's screen.</summary>
        static Module ScreenWithTwoButtons(frmConfig form, out Module a, out Module b)
        {
            // A large form gives the screen room to be drawn at a usable scale.
            form.Size = new Size(1400, 1000);
            Add(form, 6, form.tvDevice.Nodes["DeviceRoot"]);
            // Adding a type 87 module also creates its type 85 screen child, where the buttons go.
            Module screen = Add(form, 87, form.tvDevice.Nodes["DeviceRoot"]).Children.Single(m => m.moduleType == 85);
            // Both buttons start with the same default bounds, b added after a.
            a = Add(form, 86, screen.TreeNode);
            b = Add(form, 86, screen.TreeNode);
            // Selecting the screen's node makes GraphicBox draw that screen.
            form.tvDevice.SelectedNode = screen.TreeNode;
            return screen;
        }

        /// <summary>
        /// The method returns a (Rectangle, Module) tuple; only the module is kept.
        /// </summary>
        static Module TopmostAt(frmConfig form, Point at) =>
            (((Rectangle, Module))typeof(frmConfig).GetMethod("GetTopmostPtsButtonAtPoint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { at })).Item2;

        [Fact]
        public void ButtonGroupsTickedInTheGridsEditorAreDrawnOnTheScreen()
        {
            SaveTests.WithForm(DialogResult.OK, new List<string>(), form =>
            {
                ScreenWithTwoButtons(form, out Module a, out Module b);
                // The settings grid is the single ListViewEx inside settingsViewUserControl.
                var list = Field<settingsViewUserControl>(form, "settingsViewUserControl").Controls.OfType<ListViewEx.ListViewEx>().Single();
                // Looked up on each call, so the row is read again after the editor updates the
                // list.
                Func<ListViewItem> row = () => list.Items.Cast<ListViewItem>().Single(i => i.Text == "Button Groups");
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                // Handles the frmGroupEdit dialog while it is open; the timer stops so the dialog
                // is answered only once.
                timer.Tick += (s, e) =>
                {
                    frmGroupEdit dialog = Application.OpenForms.OfType<frmGroupEdit>().FirstOrDefault();
                    if (dialog == null) return;
                    timer.Stop();
                    CheckedListBox offered = dialog.Controls.OfType<CheckedListBox>().Single();
                    // Ticks every button offered, here a and b.
                    for (int i = 0; i < offered.Items.Count; i++) offered.SetItemChecked(i, true);
                    dialog.Controls.OfType<System.Windows.Forms.Button>().Single(x => x.Text == "OK").PerformClick();
                };
                timer.Start();
                list.SelectedItems.Clear();
                row().Selected = true;
                // Return on the selected row opens the group editor.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new KeyEventArgs(Keys.Return) });

                Assert.Equal("[Button, Button 2]", row().SubItems[1].Text);
                Field<PictureBox>(form, "GraphicBox").Refresh();
                // The screen's own buttons, then the group's on top of them.
                Assert.Equal(new[] { a, b, a, b }, frmConfig.controlRectangles.Select(r => r.buttonModule).Where(m => m?.moduleType == 86));
            });
        }

        [Fact]
        public void PtsConfigurationSavedAndOpenedHasTheSameModulesOnce()
        {
            var captions = new List<string>();
            // A unique file in the temp folder for each run.
            string path = Path.Combine(Path.GetTempPath(), "pts-" + Guid.NewGuid().ToString("N") + ".wcf");
            SaveTests.WithForm(DialogResult.OK, captions, form =>
            {
                ScreenWithTwoButtons(form, out _, out _);
                string[] names = form.modules.Select(m => m.FriendlyName).ToArray();
                form.fileName = path;
                form.Save();
                // The form is cleared before loading, so a module loaded twice would show up as an
                // extra name.
                form.ResetVariables();
                form.LoadConfigFile(path);
                // Same names in the same order, so each module is there once.
                Assert.Equal(names, form.modules.Select(m => m.FriendlyName));
            });
            // Nothing may have been reported while saving or opening.
            Assert.Empty(captions);
        }

        [Fact]
        public void ImageItemUnderAButtonIsDrawnWithItsIconAlsoAfterSaveAndOpen()
        {
            string path = Path.Combine(Path.GetTempPath(), "pts-" + Guid.NewGuid().ToString("N") + ".wcf");
            SaveTests.WithForm(DialogResult.OK, new List<string>(), form =>
            {
                // A white icon 9 beside the shipped ones; the button itself has no icon.
                using (var icon = new Bitmap(8, 8))
                using (var g = Graphics.FromImage(icon))
                {
                    g.Clear(Color.White);
                    // Written into the icons folder under icon number 9, as an 8×8 white JPEG.
                    icon.Save(Path.Combine(Globals.GetNXIconsDirectory(), "ICO009_dot.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                Module screen = ScreenWithTwoButtons(form, out _, out Module b);
                // Type 82 is added under b; its Options Card ID of 9 picks the icon written above.
                form.addNodeToDeviceTree(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(82, 0) }, b.TreeNode)
                    .Settings.Single(s => s.name == "Options Card ID").value = "9";
                // The centre of button b (80x40 at 0,0, drawn over a), where the icon is centred.
                Func<Module, Color> centre = s => ((Bitmap)new editorScreen(s).Draw()).GetPixel(40, 20);
                // Checked before saving, so a failure after reopening points at save or load.
                Assert.Equal(Color.White.ToArgb(), centre(screen).ToArgb());
                form.fileName = path;
                form.Save();
                form.ResetVariables();
                form.LoadConfigFile(path);
                // After reopening, the screen is a new module found again by its type 85.
                Assert.Equal(Color.White.ToArgb(), centre(form.modules.Single(m => m.moduleType == 85)).ToArgb());
            });
        }

        [Fact]
        public void BringToFrontChangesTheButtonTheScreensHitTestReturns()
        {
            SaveTests.WithForm(DialogResult.OK, new List<string>(), form =>
            {
                ScreenWithTwoButtons(form, out Module a, out Module b);
                // a and b share default bounds, so a's rectangle is also b's.
                Rectangle both = Painted(form, a);
                Point centre = new Point(both.X + both.Width / 2, both.Y + both.Height / 2);
                // With both buttons on one spot, b, the one added later, is on top.
                Assert.Same(b, TopmostAt(form, centre));

                // The menu item's Tag carries the button to bring forward.
                typeof(frmConfig).GetMethod("PtsButtonBringToFront_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { new ToolStripMenuItem("Bring to Front") { Tag = a }, EventArgs.Empty });
                // Repainted before the second hit test so controlRectangles is rebuilt in the new
                // order.
                Painted(form, a);
                Assert.Same(a, TopmostAt(form, centre));
            });
        }

        [Fact]
        public void DraggedAndResizedButtonSnapsToItsNeighbourAndUndoPutsItBack()
        {
            // A thread of its own so frmConfig and the undo stack are used from one STA thread;
            // failures are rethrown after Join.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Called only to make sure the shipped definitions are loaded.
                    ShippedDefinitions.New(86, 0, new ModuleCollection());
                    Globals.CANLib = Globals.CANLib ?? new GALLATRO.CANLib.CANLib();
                    // The using disposes the form even when an assertion fails.
                    using (var form = new frmConfig(null, "") { Size = new Size(1400, 1000) })
                    {
                        form.Show();
                        Module controller = Add(form, 6, form.tvDevice.Nodes["DeviceRoot"]);
                        Module screen = Add(form, 87, controller.TreeNode).Children.Single(m => m.moduleType == 85);
                        Module a = Add(form, 86, screen.TreeNode), b = Add(form, 86, screen.TreeNode);
                        // a is moved to 100,100; b is placed at 300,100 with size 120×60.
                        a.Settings.Single(s => s.ID == 18).value = "100";
                        a.Settings.Single(s => s.ID == 19).value = "100";
                        foreach (var (id, value) in new[] { (18, "300"), (19, "100"), (20, "120"), (21, "60") })
                            b.Settings.Single(s => s.ID == id).value = value;
                        form.tvDevice.SelectedNode = screen.TreeNode;
                        // Lets the shown form handle pending layout and paint messages before any
                        // rectangle is measured.
                        Application.DoEvents();

                        // Drag a so that its right edge comes ~3 px short of b's left edge and its top ~3 px below b's:
                        // GetSnapPosition puts it against b (x = 300 - 80) and level with it (y = 100).
                        Rectangle rect = Painted(form, a);
                        // Screen units multiplied by this scale give GraphicBox pixels, so the
                        // mouse moves below are given in screen units.
                        float scale = Field<float>(form, "currentScreenScaleX");
                        Point start = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                        Mouse(form, "GraphicBox_MouseDown", start);
                        // A move of 117,3 puts a at x = 217 (right edge 297, 3 short of b's 300)
                        // and y = 103; snapping gives 220,100. MouseUp gets the start point, and
                        // the result comes from the move.
                        Mouse(form, "GraphicBox_MouseMove", new Point(start.X + (int)Math.Round(117 * scale), start.Y + (int)Math.Round(3 * scale)));
                        Mouse(form, "GraphicBox_MouseUp", start);
                        // Bounds are X, Y, width, height.
                        Assert.Equal(new[] { "220", "100", "80", "40" }, Bounds(a));

                        // Resize by the bottom-right handle to ~117x62: GetSnapSize takes b's 120x60.
                        Thread.Sleep(20);
                        rect = Painted(form, a);
                        Point corner = new Point(rect.Right, rect.Bottom);
                        Mouse(form, "GraphicBox_MouseDown", corner);
                        // +37,+22 would make a 117×62; GetSnapSize turns it into b's 120×60 while
                        // X and Y stay as they are.
                        Mouse(form, "GraphicBox_MouseMove", new Point(corner.X + (int)Math.Round(37 * scale), corner.Y + (int)Math.Round(22 * scale)));
                        Mouse(form, "GraphicBox_MouseUp", corner);
                        Assert.Equal(new[] { "220", "100", "120", "60" }, Bounds(a));

                        // Each Undo reverses one gesture: first the resize, then the move.
                        UndoRedoManager.Undo();
                        Assert.Equal(new[] { "220", "100", "80", "40" }, Bounds(a));
                        UndoRedoManager.Undo();
                        Assert.Equal(new[] { "100", "100", "80", "40" }, Bounds(a));
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // ToString keeps the worker thread's stack trace in the message.
            if (error != null) throw new Exception(error.ToString(), error);
        }
    }
}
