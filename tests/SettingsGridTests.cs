/*
 * These tests drive settingsViewUserControl as a user would. Each test loads a module with
 * SetModule, selects a row, sends Enter to the list through its protected OnKeyDown, changes the
 * visible in-place editor and commits with EndEditing(true). The tests then check the module's
 * Config, the row text and the SettingValueChanged event. Settings that open a dialog are worked
 * by a timer that finds the dialog among the open forms. The user-level test changes the shared
 * Globals.selUserLevel and puts it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>
    /// The settings grid hosted in a form and given a module as frmConfig gives it one; edits go
    /// through the list's own Enter handling and the in-place editor.
    /// </summary>
    [Collection("WinForms")]
    public class SettingsGridTests
    {
        /// <summary>
        /// WinForms controls need a single-threaded apartment, so each body runs on a new STA
        /// thread. There the grid fills a 900×600 form that is shown before body runs.
        /// </summary>
        static void OnSta(Action<settingsViewUserControl, Form> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                // The using block disposes the form after body has run, whether or not body threw.
                using (var form = new Form { Size = new Size(900, 600) })
                {
                    var grid = new settingsViewUserControl { Dock = DockStyle.Fill };
                    form.Controls.Add(grid);
                    form.Show();
                    // An exception is caught here instead of escaping on the worker thread, where
                    // it would not fail the test.
                    try { body(grid, form); }
                    catch (Exception e) { error = e; }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // After Join the caught exception is rethrown on the test thread with the original as
            // inner exception, so xUnit reports the real failure.
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Single throws unless the grid holds exactly one ListViewEx, which fails the test.
        /// </summary>
        static ListViewEx.ListViewEx List(settingsViewUserControl grid) => grid.Controls.OfType<ListViewEx.ListViewEx>().Single();

        /// <summary>
        /// Rows are matched by their first-column text, the setting name; Single fails on a missing
        /// or repeated name.
        /// </summary>
        static ListViewItem Row(settingsViewUserControl grid, string name) => List(grid).Items.Cast<ListViewItem>().Single(i => i.Text == name);

        /// <summary>Selects the row and presses Enter on the list, which edits its value cell.</summary>
        static void PressEnterOn(settingsViewUserControl grid, string name)
        {
            var list = List(grid);
            // Clearing first leaves the named row as the only selected one, so Enter does not act
            // on a row left selected by an earlier edit.
            list.SelectedItems.Clear();
            Row(grid, name).Selected = true;
            // OnKeyDown is protected, so it is reached by reflection on Control. The call still
            // dispatches to the list's own override, without the list needing keyboard focus.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new KeyEventArgs(Keys.Return) });
        }

        /// <summary>
        /// Typing is modelled by setting Text, so parsing and clamping are left to the editor and
        /// the grid's commit.
        /// </summary>
        static Config Edit<T>(settingsViewUserControl grid, Module module, string name, string typed) where T : Control
            => Edit<T>(grid, module, name, editor => editor.Text = typed);

        static Config Edit<T>(settingsViewUserControl grid, Module module, string name, Action<T> edit) where T : Control
        {
            PressEnterOn(grid, name);
            var list = List(grid);
            Assert.True(list.IsEditing);
            // The editor may be parented to the grid or to the list, so both are searched. Single
            // over visible controls needs exactly one shown editor of type T.
            edit(grid.Controls.OfType<T>().Concat(list.Controls.OfType<T>()).Single(c => c.Visible));
            // After the commit the setting is looked up again by name, so the test sees what the
            // grid wrote into the module.
            list.EndEditing(true);
            return module.Settings.Single(s => s.name == name);
        }

        /// <summary>
        /// Every test that needs a plain module uses this definition; its Name, Width, Height,
        /// Colour and Gradient settings are the ones edited below.
        /// </summary>
        static Module Button(ModuleCollection modules) => ShippedDefinitions.New(86, 0, modules);

        [Fact]
        public void PickingAModuleListsItsSettingsWithValues()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                grid.SetModule(Button(modules), Globals.CANLib, modules, new Dictionary<Module, string>());
                var list = List(grid);
                Assert.Equal(new[] { "Setting Name", "Value", "Units" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                Assert.Equal("Button", Row(grid, "Name").SubItems[1].Text);
                Assert.Equal("80", Row(grid, "Width").SubItems[1].Text);
                // Colour is shown by the value cell's back colour, not its text. ARGB values are
                // compared because Color equality also compares names.
                Assert.Equal(Color.FromArgb(0x40, 0x40, 0x40).ToArgb(), Row(grid, "Colour").SubItems[1].BackColor.ToArgb());
            });
        }

        [Fact]
        public void NumberEditChangesTheSettingAndRaisesSettingValueChanged()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module button = Button(modules);
                grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());
                var changed = new List<Config>();
                // The handler is attached after SetModule, so only changes made by the edit below
                // are recorded.
                grid.SettingValueChanged += (s, c) => changed.Add(c);

                Config width = Edit<NumericUpDown>(grid, button, "Width", "120");

                Assert.Equal("120", width.value);
                // One edit raises exactly one event, and it carries the same Config object the
                // module holds.
                Assert.Equal(new[] { width }, changed);
                Assert.Equal("120", Row(grid, "Width").SubItems[1].Text);
            });
        }

        [Fact]
        public void ModuleNoLongerShownRaisesNoSettingValueChanged()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module first = Button(modules), second = Button(modules);
                grid.SetModule(first, Globals.CANLib, modules, new Dictionary<Module, string>());
                grid.SetModule(second, Globals.CANLib, modules, new Dictionary<Module, string>());
                var changed = new List<Config>();
                grid.SettingValueChanged += (s, c) => changed.Add(c);

                // Setting the value on first directly stands for a change made elsewhere; the
                // empty list shows the grid stopped reporting first once second was shown.
                first.Settings.Single(s => s.name == "Width").value = "120";

                Assert.Empty(changed);
            });
        }

        [Fact]
        public void NumberOutsideItsLimitsIsClampedAndNonNumberIsIgnored()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module button = Button(modules);
                grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());

                // Width 5000 is clamped to 1024, and Gradient -300 is clamped to -128.
                Assert.Equal("1024", Edit<NumericUpDown>(grid, button, "Width", "5000").value);
                Assert.Equal("-128", Edit<NumericUpDown>(grid, button, "Gradient", "-300").value);
                // The text abc does not parse, so Width keeps the 1024 left by the first edit.
                Assert.Equal("1024", Edit<NumericUpDown>(grid, button, "Width", "abc").value);
            });
        }

        [Fact]
        public void StepAfterADecimalEditChangesAWholeNumberByOne()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module controller = ShippedDefinitions.New(6, 0, modules), button = Button(modules);
                grid.SetModule(controller, new GALLATRO.CANLib.CANLib(), modules, new Dictionary<Module, string>());

                // The typed 1.5 is stored as 15: this value is edited with one decimal and stored
                // as a whole number ten times larger.
                Assert.Equal("15", Edit<NumericUpDown>(grid, controller, "Temperature Offset", "1.5").value);
                // One step up takes the stored baud rate from 250000 to 250001, so a whole-number
                // row steps by 1 after a decimal edit on another row.
                Assert.Equal("250001", Edit<NumericUpDown>(grid, controller, "CAN Baud Rate", editor => editor.UpButton()).value);

                // A decimal edit is left as the last one before another module is shown. Gradient
                // must still step by exactly one, which shows the step does not carry across
                // SetModule.
                Edit<NumericUpDown>(grid, controller, "Temperature Offset", "2.5");
                grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());
                Assert.Equal("1", Edit<NumericUpDown>(grid, button, "Gradient", editor => editor.UpButton()).value);
            });
        }

        [Fact]
        public void TextEditRenamesTheModule()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module button = Button(modules);
                grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());

                Assert.Equal("Horn", Edit<TextBox>(grid, button, "Name", "Horn").value);
                // Committing the Name row also renames the module itself.
                Assert.Equal("Horn", button.FriendlyName);
            });
        }

        [Fact]
        public void EnumEditStoresTheChosenPairsValue()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module pts = ShippedDefinitions.New(87, 0, modules);
                grid.SetModule(pts, Globals.CANLib, modules, new Dictionary<Module, string>());

                // The combo lists value–label pairs. Choosing one stores only its value, 2, while
                // the cell keeps the full text.
                Assert.Equal("2", Edit<SettingComboBox>(grid, pts, "Orientation", "2 - Portrait Inverted").value);
                Assert.Equal("2 - Portrait Inverted", Row(grid, "Orientation").SubItems[1].Text);
            });
        }

        [Fact]
        public void RowsLockedByTheUserLevelAreGreyAndNotEdited()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module button = Button(modules);
                button.Settings.Single(s => s.name == "Height").value = "50";
                // selUserLevel is shared static state, so the finally restores Advanced for the
                // tests that run later.
                Globals.selUserLevel = UserLevels.Essential;
                try
                {
                    grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());
                    // Held at its preset, Width is locked and moved to the end, past Height, which was changed.
                    Assert.Equal(Color.Gray, Row(grid, "Width").BackColor);
                    var rows = List(grid).Items.Cast<ListViewItem>().ToList();
                    Assert.True(rows.IndexOf(Row(grid, "Width")) > rows.IndexOf(Row(grid, "Height")));
                    PressEnterOn(grid, "Width");
                    // Enter on a locked row starts no edit, while the changed Height row still
                    // opens its editor.
                    Assert.False(List(grid).IsEditing);
                    PressEnterOn(grid, "Height");
                    Assert.True(List(grid).IsEditing);
                }
                finally
                {
                    Globals.selUserLevel = UserLevels.Advanced;
                }
            });
        }

        /// <summary>
        /// A channel set or time setting is added to a button as a definition would give it. The
        /// dialog the grid opens is worked from a timer.
        /// </summary>
        static void EditInDialog(settingsViewUserControl grid, Form host, string name, Action<Form> work)
        {
            // A WinForms timer ticks through whatever message loop runs on this thread, so it can
            // reach a dialog opened during the Enter press.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Any open form other than the host is taken as the dialog. Until one appears, the
                // tick returns and tries again 100 ms later.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != host);
                if (dialog == null) return;
                // The timer stops before work so that a later tick cannot work the same dialog
                // twice.
                timer.Stop();
                work(dialog);
            };
            timer.Start();
            PressEnterOn(grid, name);
        }

        static Config AddSetting(Module module, string name, DataTypeEnum type, string value, IJSONType valueObject = null)
        {
            // The setting is built by hand with limits 0 to 86400, and its preset equals its
            // starting value.
            var setting = new Config { ID = 90, parent = 255, name = name, parentModule = module, min = "0", max = "86400", preset = value, units = "" };
            setting.typeEnum = type;
            setting.SetValueSilent(value);
            // valueObject is assigned only when given; otherwise the setting keeps whatever
            // setting the value left.
            if (valueObject != null) setting.valueObject = valueObject;
            module.Settings.Add(setting);
            return setting;
        }

        [Fact]
        public void ChannelSetChosenInTheDialogReachesTheSetting()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module button = Button(modules), gof = ShippedDefinitions.New(43, 4, modules);
                // Both modules join the collection passed to SetModule, and the dialog's first row
                // is gof's.
                modules.Add(button);
                modules.Add(gof);
                Config set = AddSetting(button, "Outputs", DataTypeEnum.globalOPFuncIDsChan, "", new globalOPFuncIDChanType(new globalOPFuncIDChanType.opFuncModChan[0]));
                grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());

                EditInDialog(grid, form, "Outputs", dialog =>
                {
                    var cells = dialog.Controls.OfType<DataGridView>().Single();
                    cells.Rows[0].Cells[3].Value = true;   // channel C
                    dialog.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Save and Close").PerformClick();
                });

                // The ticked cell gives one pair, gof with channel 2. The value cell shows it by
                // the module's function name and the letter C.
                var chosen = ((globalOPFuncIDChanType)set.valueObject).GroupModChans.Single();
                Assert.Same(gof, chosen.module);
                Assert.Equal(2, chosen.channel);
                Assert.Equal("[Lightbar Function, C]", Row(grid, "Outputs").SubItems[1].Text);
            });
        }

        [Fact]
        public void DayTimeDialogWritesSecondsWithinTheLimits()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module button = Button(modules);
                // 3661 s is 0 days, 1 hour, 1 minute and 1 second, which is what the dialog's four
                // fields must show.
                Config delay = AddSetting(button, "Delay", DataTypeEnum.daySecsU32, "3661");
                grid.SetModule(button, Globals.CANLib, modules, new Dictionary<Module, string>());

                EditInDialog(grid, form, "Delay", dialog =>
                {
                    NumericUpDown[] fields = dialog.Controls.OfType<NumericUpDown>().ToArray();
                    Assert.Equal(new decimal[] { 0, 1, 1, 1 }, fields.Select(f => f.Value));
                    fields[0].Value = 2;   // two days is past the max of 86400 s
                    dialog.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "OK").PerformClick();
                });

                // Two days are 172800 s, past the max, so the stored value is clamped to 86400.
                // The cell shows that as 01.00:00:00, one day.
                Assert.Equal("86400", delay.value);
                Assert.Equal("01.00:00:00", Row(grid, "Delay").SubItems[1].Text);
            });
        }

        [Fact]
        public void NotesBoxKeepsANotePerModule()
        {
            OnSta((grid, form) =>
            {
                var modules = new ModuleCollection();
                Module first = Button(modules), second = Button(modules);
                var notes = new Dictionary<Module, string>();
                // The notes box is the only RichTextBox in the grid's only GroupBox.
                RichTextBox box = grid.Controls.OfType<GroupBox>().Single().Controls.OfType<RichTextBox>().Single();

                grid.SetModule(first, Globals.CANLib, modules, notes);
                box.Text = "check wiring";
                // Switching modules stores the box text under the module being left, then loads
                // the next module's note, which is empty when it has none.
                grid.SetModule(second, Globals.CANLib, modules, notes);
                Assert.Equal("", box.Text);
                grid.SetModule(first, Globals.CANLib, modules, notes);
                Assert.Equal("check wiring", box.Text);
                // Second's empty note was never stored, so first is the only key.
                Assert.Equal(new[] { first }, notes.Keys);
            });
        }
    }
}
