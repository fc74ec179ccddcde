/*
 * Exercises solution export and import and configuration locking by driving frmConfig and frmMain
 * through their private members, reached by reflection. The solution test saves a configuration,
 * writes it as a solution in either format version, resets the form and reads the solution back.
 * It then compares module names, a setting and the description. The lock tests drive File › Lock,
 * Open, Unlock and New through frmMain's private handlers. Globals.password and
 * Globals.configLocked are process-wide, so each lock test clears them in finally.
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
    /// <summary>Solution files (File › Export Solution File, Help › Export Solution V1) and the lock.</summary>
    public class SolutionTests
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Finds a private instance method by name on the object's runtime type and invokes it; the
        /// name must be unique, since GetMethod throws when several overloads match.
        /// </summary>
        static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Private).Invoke(target, args);

        [Theory]
        [InlineData(2)]
        [InlineData(1)]
        public void SolutionOpensWithTheSavedConfigurationAndItsDescription(int version)
        {
            // The solution shares the saved file's unique name but takes the .nxs extension.
            string saved = Path.Combine(Path.GetTempPath(), "sol-" + Guid.NewGuid().ToString("N") + ".wcf"), solution = Path.ChangeExtension(saved, ".nxs");
            var captions = new List<string>();
            SaveTests.WithForm(DialogResult.OK, captions, form =>
            {
                form.LoadConfigFile(SaveTests.StartingFile());
                form.modules.Single(m => m.FriendlyName == "Front Panel").Settings.Single(c => c.name == "Configuration Name").value = "Fire Truck";
                form.fileName = saved;
                form.Save();
                // Module names are captured in order after the save, so the reopened solution must
                // give them back in the same order.
                string[] names = form.modules.Select(m => m.FriendlyName).ToArray();
                // What the description dialog gives ExportSolution, then the file its Save dialog names.
                typeof(frmConfig).GetProperty("curSolutionDesc", Private).SetValue(form, "Pump 2, rev B");
                // The first byte read back must equal the version written, for both 1 and 2.
                form.WriteSolution(solution, version);
                Assert.Equal((byte)version, SolutionBinaryHelper.GetVersion(solution));

                form.ResetVariables();
                // The description is cleared along with the modules, so reading it back proves it
                // came from the solution file.
                typeof(frmConfig).GetProperty("curSolutionDesc", Private).SetValue(form, null);
                form.ReadSolution(solution);
                Assert.Equal(names, form.modules.Select(m => m.FriendlyName));
                Assert.Equal("Fire Truck", form.modules.Single(m => m.FriendlyName == "Front Panel").Settings.Single(c => c.name == "Configuration Name").value);
                Assert.Equal("Pump 2, rev B", typeof(frmConfig).GetProperty("curSolutionDesc", Private).GetValue(form));
            });
            Assert.Empty(captions);
        }

        [Fact]
        public void FileThatIsNotASolutionIsRefusedWithTheProgramsMessage()
        {
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "not a solution");
            var messages = new List<string>();
            // The box stays open until RecordMessages has read it.
            SaveTests.WithForm(DialogResult.None, new List<string>(), form =>
            {
                using (SaveTests.RecordMessages(messages))
                    form.ReadSolution(text);
                // A refused file leaves the form with no modules.
                Assert.Empty(form.modules);
            });
            // The recorded text joins the box's caption and its message with a colon.
            Assert.Equal(new[] { "Open Solution File: Unexpected end of solution file." }, messages);
        }

        [Fact]
        public void LockedConfigurationOpensLockedAndOnlyItsPasswordUnlocksIt()
        {
            string path = SaveTests.StartingFile();
            var captions = new List<string>();
            try
            {
                SaveTests.OnSta(DialogResult.OK, captions, () =>
                {
                    using (var main = StartTests.MainWithoutUpdates(path))
                    {
                        main.Show();
                        // The configuration form and its tab control are private fields, read
                        // directly so tab changes can be seen.
                        var form = (frmConfig)typeof(frmMain).GetField("childForm", Private).GetValue(main);
                        var tabs = (TabControl)typeof(frmConfig).GetField("tabMain", Private).GetValue(form);
                        // The tab names before locking are kept so unlocking can be checked to
                        // restore the same set in the same order.
                        string[] unlocked = tabs.TabPages.Cast<TabPage>().Select(t => t.Name).ToArray();
                        var error = new Label();
                        // File › Lock Configuration's dialog: password, confirmation, Lock.
                        Call(main, "LockAction", new TextBox { Text = "pump" }, new TextBox { Text = "pump" }, error, new Form());
                        // Saving after locking writes the lock into the file.
                        form.Save();
                        Globals.password = null;   // as at a fresh start
                        Call(main, "LoadFrmConfig", path);   // File › Open

                        Assert.True(Globals.configLocked);
                        // A locked configuration shows only the tabUpDown tab and enables the
                        // Unlock menu item.
                        Assert.Equal(new[] { "tabUpDown" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Name));
                        Assert.True(((ToolStripMenuItem)typeof(frmMain).GetField("UnlockMenuItem", Private).GetValue(main)).Enabled);
                        // File › Unlock Configuration's dialog.
                        Call(main, "UnlockAction", new TextBox { Text = "pumps" }, error, new Form());
                        // A wrong password leaves the configuration locked and puts the message in
                        // the dialog's error label.
                        Assert.Equal("Incorrect password.", error.Text);
                        Assert.True(Globals.configLocked);
                        Call(main, "UnlockAction", new TextBox { Text = "pump" }, error, new Form());
                        Assert.False(Globals.configLocked);
                        Assert.Equal(unlocked, tabs.TabPages.Cast<TabPage>().Select(t => t.Name));
                    }
                });
            }
            finally
            {
                Globals.password = null;
                Globals.configLocked = false;
            }
            // Exactly two boxes with this caption, and no others, appear during the whole test.
            Assert.Equal(new[] { "Configuration Locked", "Configuration Locked" }, captions);
        }

        [Fact]
        public void NewConfigurationAfterALockedOneOpensUnlockedAndLocksWithItsOwnPassword()
        {
            string path = Path.Combine(Path.GetTempPath(), "relock-" + Guid.NewGuid().ToString("N") + ".wcf");
            try
            {
                // DialogResult.No answers the save prompt that File › New raises after the lock
                // changed the configuration.
                SaveTests.OnSta(DialogResult.No, new List<string>(), () =>
                {
                    using (var main = StartTests.MainWithoutUpdates())
                    {
                        main.Show();
                        var form = (frmConfig)typeof(frmMain).GetField("childForm", Private).GetValue(main);
                        var menu = new[] { "lockMenuItem", "UnlockMenuItem" }.Select(n => (ToolStripMenuItem)typeof(frmMain).GetField(n, Private).GetValue(main)).ToArray();
                        Action<string> lockWith = password => Call(main, "LockAction", new TextBox { Text = password }, new TextBox { Text = password }, new Label(), new Form());
                        lockWith("old");
                        Call(main, "mnuNew_Click", null, EventArgs.Empty);   // File › New, "No" to saving
                        // Lock is enabled and Unlock disabled after New, so the old lock did not
                        // carry over.
                        Assert.Equal(new[] { true, false }, menu.Select(m => m.Enabled));
                        DeviceTreeTests.Drop(form, 6, 0, form.tvDevice.Nodes["DeviceRoot"]);
                        form.fileName = path;
                        form.Save();
                        form.LoadConfigFile(path);
                        // A configuration saved without a lock reopens with no password.
                        Assert.Null(Globals.password);
                        lockWith("new");
                        form.Save();
                        Globals.password = null;
                        form.LoadConfigFile(path);
                        // The file keeps the password through HashPassword, so reopening yields
                        // the hash of "new", and the menu swaps to Unlock enabled.
                        Assert.Equal(Call(main, "HashPassword", "new"), Globals.password);
                        Assert.Equal(new[] { false, true }, menu.Select(m => m.Enabled));
                    }
                });
            }
            finally
            {
                Globals.password = null;
                Globals.configLocked = false;
            }
        }
    }
}
