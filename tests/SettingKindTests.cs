/*
 * Each test builds the same configuration in a real frmConfig and changes settings only through
 * the user-facing paths. It presses Enter on a settings row, works the dialog or in-place editor
 * that opens, saves to a temporary file, resets the form and reopens that file. It then reads back
 * the stored value, and sometimes the text the grid shows for it. Private controls are reached by
 * reflection. Tests that depend on the vehicle library swap Globals.CANLib for a small library
 * they build themselves and put the original back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>
    /// A setting of each kind the settings grid edits, as the shipped definitions give it: the module
    /// is selected in the device tree, the value set through the grid's editor, then File › Save,
    /// New and File › Open, and the value read back.
    /// </summary>
    [Collection("WinForms")]
    public class SettingKindTests
    {
        /// <summary>
        /// Wraps the shipped definition for the type/mode pair in the node the palette would drag
        /// and lets the form insert it under target, returning the new Module so later steps can
        /// add children under its TreeNode.
        /// </summary>
        static Module Add(frmConfig form, int type, int mode, TreeNode target) =>
            form.addNodeToDeviceTree(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(type, mode) }, target);

        /// <summary>
        /// Counts in form.modules order, so nth 1 is the second module of that type; ElementAt
        /// throws if there are fewer.
        /// </summary>
        static Module M(frmConfig form, int type, int nth = 0) => form.modules.Where(m => m.moduleType == type).ElementAt(nth);

        /// <summary>
        /// Single throws when the module has no setting with that name, or more than one, so a
        /// renamed setting fails loudly instead of checking the wrong row.
        /// </summary>
        static Config S(Module module, string name) => module.Settings.Single(s => s.name == name);

        /// <summary>
        /// The grid control is a private field of frmConfig, so it is read by reflection; the list
        /// inside it must be its only ListViewEx child.
        /// </summary>
        static ListViewEx.ListViewEx List(frmConfig form) =>
            ((Control)typeof(frmConfig).GetField("settingsViewUserControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Controls.OfType<ListViewEx.ListViewEx>().Single();

        /// <summary>
        /// A controller (its inputs and outputs), two Areas, two output functions, and a PTS with
        /// two screens, a screen button and its handset buttons; edit runs on it, check on the
        /// configuration saved and opened again.
        /// </summary>
        static void RoundTrip(Action<frmConfig> edit, Action<frmConfig> check)
        {
            // A Guid in the name gives each run its own file, so tests never read one another's
            // saves.
            string path = Path.Combine(Path.GetTempPath(), "kinds-" + Guid.NewGuid().ToString("N") + ".wcf");
            var captions = new List<string>();
            // WithForm runs the body on a form it owns and collects the captions it records into
            // the list; the final assertion requires that list to stay empty.
            SaveTests.WithForm(DialogResult.OK, captions, form =>
            {
                // The controller as the palette drops it, which adds the configuration's first Area.
                TreeNode root = form.tvDevice.Nodes["DeviceRoot"];
                // DragEventArgs carries screen coordinates, so the point two pixels inside
                // DeviceRoot's bounds is converted from tree coordinates to land the drop on that
                // node.
                var at = form.tvDevice.PointToScreen(new System.Drawing.Point(root.Bounds.X + 2, root.Bounds.Y + 2));
                form.Tree_DragDrop(form.tvDevice, new DragEventArgs(new DataObject(new JsonModuleTreeNode { Module = TextAsset.GetModuleByModuleTypeAndMode(6, 0) }), 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy));
                // Each Add goes under a named root node or under a module already built above, so
                // the order matters: the later Adds need pts and the first type-85 module to
                // exist.
                Add(form, 11, 0, form.tvDevice.Nodes["ConfigRoot"]);
                Add(form, 43, 4, form.tvDevice.Nodes["GlobalOutputFunctions"]);
                Add(form, 43, 4, form.tvDevice.Nodes["GlobalOutputFunctions"]);
                Module pts = Add(form, 87, 0, form.tvDevice.Nodes["DeviceRoot"]);
                Add(form, 85, 0, pts.TreeNode);
                Add(form, 86, 0, M(form, 85).TreeNode);
                edit(form);
                // Save, ResetVariables, then LoadConfigFile means check sees only what the file
                // kept, not objects left over from editing.
                form.fileName = path;
                form.Save();
                form.ResetVariables();
                form.LoadConfigFile(path);
                check(form);
            });
            Assert.Empty(captions);
        }

        /// <summary>Selects the module in the device tree and presses Enter on the row, as a click on its value does.</summary>
        static void Click(frmConfig form, Module module, string row)
        {
            // The grid follows the tree selection, so selecting the node fills the list with this
            // module's rows before one is picked.
            form.tvDevice.SelectedNode = module.TreeNode;
            var list = List(form);
            // Clearing first leaves exactly one selected row, the one Enter acts on.
            list.SelectedItems.Clear();
            list.Items.Cast<ListViewItem>().Single(i => i.Text == row).Selected = true;
            // OnKeyDown is protected on Control, so it is invoked by reflection to send the list
            // the same Enter a keypress would.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new KeyEventArgs(Keys.Return) });
        }

        /// <summary>The value the grid shows for the module's setting once the module is selected.</summary>
        static string Shown(frmConfig form, Module module, string row)
        {
            form.tvDevice.SelectedNode = module.TreeNode;
            // SubItems[1] is the Value column, after the setting name in column 0.
            return List(form).Items.Cast<ListViewItem>().Single(i => i.Text == row).SubItems[1].Text;
        }

        /// <summary>Clicks the row and works the dialog it opens from a timer, as a user would.</summary>
        static void InDialog<T>(frmConfig form, Module module, string row, Action<T> work) where T : Form
        {
            Exception failure = null;
            // The dialog is modal, so Click does not return until it closes; the timer keeps
            // ticking inside the dialog's message loop and polls every 100 ms for an open form of
            // type T.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (dialog == null) return;
                    // Stopping before work runs keeps a later tick from working the same dialog a
                    // second time.
                    timer.Stop();
                    // A failure is stored and the dialog closed so the modal loop ends and Click
                    // returns; it is rethrown below on the test's own path, with the original kept
                    // as the inner exception.
                    try { work(dialog); } catch (Exception x) { failure = x; dialog.Close(); }
                };
                timer.Start();
                Click(form, module, row);
            }
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// Single requires exactly one button whose text is "OK" among the dialog's direct
        /// controls.
        /// </summary>
        static void Ok(Form dialog) => dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();

        /// <summary>Clicks the row, picks the combo's item that matches and ends the edit as Enter does.</summary>
        static void Pick(frmConfig form, Module module, string row, Func<object, bool> item)
        {
            Click(form, module, row);
            var list = List(form);
            // The combo may sit on the list's parent or inside the list itself, so both are
            // searched and only the one currently visible is taken.
            ComboBox combo = list.Parent.Controls.OfType<ComboBox>().Concat(list.Controls.OfType<ComboBox>()).Single(c => c.Visible);
            // First throws if no item matches, so a missing choice fails at this point rather than
            // saving the old value.
            combo.SelectedItem = combo.Items.Cast<object>().First(item);
            // EndEditing(true) commits the chosen item to the setting, as Enter would.
            list.EndEditing(true);
        }

        /// <summary>The module a link combo's item stands for; null for its blank first item.</summary>
        static object Linked(object item) => item is string ? null : item.GetType().GetProperty("module").GetValue(item);

        [Fact]
        public void DayTimeDialogValuesSurviveSaveAndOpen() => RoundTrip(form =>
        {
            InDialog<frmDayTime>(form, M(form, 6), "Idle Shutdown Delay", dialog =>
            {
                // The first field is days; two days exceeds the one-day limit, so the stored value
                // is clamped to 86400 seconds.
                dialog.Controls.OfType<NumericUpDown>().First().Value = 2;   // two days is past its max of one
                Ok(dialog);
            });
            InDialog<frmDayTime>(form, M(form, 6), "Ignition Off Delay", dialog =>
            {
                // The last field's 12.5 comes back as the stored text "125".
                dialog.Controls.OfType<NumericUpDown>().Last().Value = 12.5M;
                Ok(dialog);
            });
        }, form =>
        {
            Assert.Equal("86400", S(M(form, 6), "Idle Shutdown Delay").value);
            Assert.Equal("125", S(M(form, 6), "Ignition Off Delay").value);
        });

        [Fact]
        public void ByteArrayAndScheduleDialogValuesSurviveSaveAndOpen() => RoundTrip(form =>
        {
            InDialog<frmMegEdit>(form, M(form, 6), "CAN Wake Message", dialog =>
            {
                // The text box takes comma-separated byte values, which must come back as the same
                // text.
                dialog.Controls.OfType<TextBox>().Single().Text = "1,2,255";
                Ok(dialog);
            });
            InDialog<frmScheduleEdit>(form, M(form, 6), "Daily Schedule", dialog =>
            {
                var rows = dialog.Controls.OfType<DataGridView>().Single().Rows;
                // Columns are enabled, on, then time. 07:30:00 is 27000 s = 0x6978; with bits 31
                // and 30 set this becomes 0xC0006978. 19:00:00 is 68400 s = 0x10B30, with only bit
                // 31 set, giving 0x80010B30.
                rows.Add(true, true, "07:30:00");
                rows.Add(true, false, "19:00:00");
                Ok(dialog);
            });
        }, form =>
        {
            Assert.Equal("1,2,255", S(M(form, 6), "CAN Wake Message").value);
            // Enabled is bit 31, on bit 30, then the seconds of the day.
            Assert.Equal("0xC0006978,0x80010B30", S(M(form, 6), "Daily Schedule").value);
        });

        [Fact]
        public void PaletteColourSurvivesSaveAndOpen() => RoundTrip(form =>
        {
            InDialog<DALVIREX.frm_col>(form, M(form, 86), "Icon Colour", dialog =>
            {
                // The dialog's result fields are set directly and the dialog closed, with no OK
                // button pressed.
                dialog.result_idx = 12;   // a dim green swatch
                dialog.result_dim = true;
                dialog.Close();
            });
        }, form =>
        {
            // Both the stored value object and the grid's text must give the same colour string
            // after reopening.
            Assert.Equal("#0120FF20", S(M(form, 86), "Icon Colour").valueObject.ToString());
            Assert.Equal("#0120FF20", Shown(form, M(form, 86), "Icon Colour"));
        });

        [Fact]
        public void GroupListsSurviveSaveAndOpen()
        {
            // IDs are recorded during edit, before the save, so check can compare them with what
            // the reopened file holds.
            string functions = null, buttons = null;
            RoundTrip(form =>
            {
                Action<frmGroupEdit> tickAll = dialog =>
                {
                    var boxes = dialog.Controls.OfType<CheckedListBox>().Single();
                    // Every listed item is ticked, so the saved list should name every candidate
                    // module.
                    for (int i = 0; i < boxes.Items.Count; i++) boxes.SetItemChecked(i, true);
                    Ok(dialog);
                };
                InDialog(form, M(form, 5), "Global Output Functions", tickAll);
                InDialog(form, M(form, 26), "Interlocked Buttons", tickAll);
                // The expected lists are the IDs of every type-43 module and of every type-26
                // module except the first, which is the one being edited, joined with commas in
                // form.modules order.
                functions = string.Join(",", form.modules.Where(m => m.moduleType == 43).Select(m => m.ID));
                buttons = string.Join(",", form.modules.Where(m => m.moduleType == 26).Skip(1).Select(m => m.ID));
            }, form =>
            {
                Assert.Equal(functions, S(M(form, 5), "Global Output Functions").valueObject.ToString());
                Assert.Equal(buttons, S(M(form, 26), "Interlocked Buttons").valueObject.ToString());
            });
        }

        [Fact]
        public void ComboChoicesSurviveSaveAndOpen()
        {
            // Linked modules are recreated on reopen, so links are compared by ID captured before
            // the save rather than by object identity.
            int area = 0, screen = 0;
            var canlib = Globals.CANLib;
            // A fresh library with one make and one connection point, number 7, gives the
            // connection point combo a known item; the original is restored in finally so other
            // tests see it unchanged.
            Globals.CANLib = new GALLATRO.CANLib.CANLib();
            Globals.CANLib.makes.Add(new GALLATRO.CANLib.canlib_const(null, 0, "Ford", null, ""));
            Globals.CANLib.conpoints.Add(new GALLATRO.CANLib.canlib_conpoint(Globals.CANLib, 0, 7, "Transit", "", new byte[] { 1 }));
            try
            {
                RoundTrip(form =>
                {
                    area = M(form, 11, 1).ID;
                    screen = M(form, 85, 1).ID;
                    Pick(form, M(form, 3), "Area", i => Linked(i) == M(form, 11, 1));
                    // Boolean combos offer the strings "True" and "False"; "True" is stored as
                    // "1".
                    Pick(form, M(form, 3), "Invert", i => (string)i == "True");
                    Pick(form, M(form, 86), "Go To Screen", i => Linked(i) == M(form, 85, 1));
                    Pick(form, M(form, 86), "Use Group Style", i => (string)i == "True");
                    // Connection point items read as the number followed by " - ", and only the
                    // number, "7", is stored.
                    Pick(form, M(form, 6), "Vehicle Connection Point", i => ((string)i).StartsWith("7 - "));
                }, form =>
                {
                    Assert.Equal(area, ((ModuleLinkType)S(M(form, 3), "Area").valueObject).Module.ID);
                    Assert.Equal("1", S(M(form, 3), "Invert").value);
                    Assert.Equal(screen, ((ModuleLinkType)S(M(form, 86), "Go To Screen").valueObject).Module.ID);
                    Assert.Equal("1", S(M(form, 86), "Use Group Style").value);
                    Assert.Equal("7", S(M(form, 6), "Vehicle Connection Point").value);
                });
            }
            finally { Globals.CANLib = canlib; }
        }

        [Fact]
        public void CanLibCodeOfTheChosenConnectionPointSurvivesSaveAndOpenWithNoProfile()
        {
            var canlib = Globals.CANLib;
            Globals.CANLib = new GALLATRO.CANLib.CANLib();
            Globals.CANLib.makes.Add(new GALLATRO.CANLib.canlib_const(null, 0, "Ford", null, ""));
            Globals.CANLib.conpoints.Add(new GALLATRO.CANLib.canlib_conpoint(Globals.CANLib, 0, 7, "Transit", "", new byte[] { 1, 2, 0xFE }));
            try
            {
                RoundTrip(form =>
                {
                    // The new type-27 module goes under the first type-11 module, the Area the
                    // dropped controller added.
                    Add(form, 27, 0, M(form, 11).TreeNode);
                    Pick(form, M(form, 27), "Base Colour", i => ((string)i).StartsWith("7 - "));
                    // The library is emptied after the pick and before the save, so the bytes
                    // checked after reopening can only come from the setting itself.
                    Globals.CANLib.conpoints.Clear();
                }, form => Assert.Equal(new byte[] { 1, 2, 0xFE }, M(form, 27).Configs.Single(c => c.ID == 220).bValue));
            }
            finally { Globals.CANLib = canlib; }
        }

        [Fact]
        public void HexValuesSurviveSaveAndOpen() => RoundTrip(form =>
        {
            Click(form, M(form, 6), "CAN Node Address");
            // The in-place text box is found the same way as the combo in Pick; hex text is
            // accepted.
            List(form).Parent.Controls.OfType<TextBox>().Concat(List(form).Controls.OfType<TextBox>()).Single(c => c.Visible).Text = "0x1F";
            List(form).EndEditing(true);
        }, form =>
        {
            // 0x1F is stored as the decimal 31 and shown again as "0x1F"; the neighbouring CAN
            // Base Identifier must still read 1280.
            Assert.Equal("31", S(M(form, 6), "CAN Node Address").value);
            Assert.Equal("1280", S(M(form, 6), "CAN Base Identifier").value);
            Assert.Equal("0x1F", Shown(form, M(form, 6), "CAN Node Address"));
        });
    }
}
