/*
 * Builds the main window and its configuration form the way the program's start does, then checks
 * what a user would see. Each test body runs on a new single-threaded apartment thread through
 * OnSta. MainWithoutUpdates and CloseReleaseNotes remove the two things at start that would need
 * outside input. Tests that run a message loop hook Shown to read state, then queue a close so
 * Application.Run returns. Values are captured into locals and asserted back on the test thread.
 * Every test calls ShippedDefinitions.New(6, 0, new ModuleCollection()) before any form is made.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>The main window and its configuration form, made as the program's start makes them.</summary>
    [Collection("frmMain")] // frmMain's update check at start reaches the update server UpdateTests runs
    public class StartTests
    {
        /// <summary>
        /// Windows Forms controls need an STA thread, so the body runs on a fresh one, and Join
        /// blocks until it ends. An exception escaping a worker thread would end the process, so it
        /// is caught in the closure. It is rethrown here with the same message and the original as
        /// InnerException.
        /// </summary>
        internal static void OnSta(Action body)
        {
            Exception error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>Closes the release notes the first start shows, as a user would.</summary>
        static System.Windows.Forms.Timer CloseReleaseNotes()
        {
            // A Forms timer ticks only while this thread pumps messages, so it fires inside
            // Application.Run or ShowDialog and checks every 100 ms.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // ToList copies the list first, because closing a form removes it from OpenForms while
            // it is being enumerated.
            timer.Tick += (s, e) => { foreach (var f in Application.OpenForms.OfType<ReleaseNotesForm>().ToList()) f.Close(); };
            timer.Start();
            // The caller owns the timer, and disposing it in a using block stops further ticks.
            return timer;
        }

        /// <summary>Makes the main window as the program does, without the update check its Shown starts.</summary>
        internal static frmMain MainWithoutUpdates(string file = "")
        {
            var main = new frmMain(file);
            // CreateDelegate binds main's own FrmMain_Shown, and RemoveEventHandler drops the
            // equal delegate from Shown, so the update check never starts when the window is
            // shown.
            typeof(Form).GetEvent("Shown").RemoveEventHandler(main, Delegate.CreateDelegate(typeof(EventHandler), main, "FrmMain_Shown"));
            return main;
        }

        /// <summary>
        /// Reads a public or non-public instance field of the object's runtime type by name. A
        /// wrong name makes GetField return null and the call throw, and a wrong T fails the cast.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        [Fact]
        public void ConfigurationFormShowsTheControllerRootAndTheDefinitionsInItsPalette()
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            OnSta(() =>
            {
                // This frmMain is only the owner and is never shown, so its Shown handler stays
                // attached but never runs.
                using (var main = new frmMain(""))
                using (var form = new frmConfig(main, ""))
                {
                    form.Show();
                    Assert.Equal("frmConfig", form.Name);
                    Assert.Equal("Controller", form.tvDevice.Nodes["DeviceRoot"].Text);
                    var palette = Field<ModulesUserControl>(form, "modulesUserControl11");
                    // Single requires exactly one TreeView in the palette, and Flatten reaches
                    // every depth so nested entries are searched.
                    var nodes = palette.Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().SelectMany(Flatten).Select(n => n.Text);
                    Assert.Contains("Controller: Front Panel", nodes);
                    form.Close();
                }
            });
        }

        /// <summary>
        /// Yields nodes in preorder: for root A with child B and grandchild C, the order is A, B,
        /// C.
        /// </summary>
        static System.Collections.Generic.IEnumerable<TreeNode> Flatten(TreeNode n) => new[] { n }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(Flatten));

        [Fact]
        public void ProgramStartShowsTheMainWindowWithTheConfigurationForm()
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            string title = null, root = null;
            OnSta(() =>
            {
                Globals.SetWorkingDirectory();
                using (var timer = CloseReleaseNotes())
                {
                    // The default empty file name opens no file.
                    var main = MainWithoutUpdates();
                    main.Shown += (s, e) =>
                    {
                        title = main.Text;
                        // Single requires exactly one frmConfig among the MDI children once start
                        // has finished.
                        root = main.MdiChildren.OfType<frmConfig>().Single().tvDevice.Nodes["DeviceRoot"].Text;
                        // BeginInvoke defers Close until the Shown handler has returned, and
                        // closing main ends Application.Run.
                        main.BeginInvoke((Action)main.Close);
                    };
                    Application.Run(main);
                }
            });
            // Asserted after OnSta returns, so a failure is reported on the test thread rather
            // than the STA thread.
            Assert.Equal("WDCNX Configuration Editor RELEASE VERSION: Build 2.161.0.0", title);
            Assert.Equal("Controller", root);
        }

        [Fact]
        public void UserLevelSetInPreferencesShowsInTheLabelClearOfTheUpdateBar()
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            string label = null;
            bool clear = false;
            int before = 0, stored = 0;
            OnSta(() =>
            {
                Globals.SetWorkingDirectory();
                using (var timer = CloseReleaseNotes())
                {
                    var main = MainWithoutUpdates();
                    main.Shown += (s, e) =>
                    {
                        var lbl = Field<Label>(main, "userLeveLbl");
                        // IntersectsWith is false when the two rectangles do not overlap, and
                        // rectangles that only share an edge count as clear.
                        clear = !Field<Control>(main, "textProgressBar_update").Bounds.IntersectsWith(lbl.Bounds);
                        // The stored level is saved so it can be put back after the dialog changes
                        // it.
                        before = Preferences.CheckUserlevel;
                        using (var prefs = new frmPreferences())
                        {
                            Field<ComboBox>(prefs, "cmbUserLevel").SelectedItem = UserLevels.Essential;
                            // ShowDialog blocks until the dialog closes, so clicking its accept
                            // button from Shown closes it with the chosen level and no user input.
                            prefs.Shown += (s2, e2) => prefs.AcceptButton.PerformClick();
                            prefs.ShowDialog(main);
                        }
                        // Read after the dialog has closed, so the label shows whatever accepting
                        // the dialog changed.
                        label = lbl.Text;
                        stored = Preferences.CheckUserlevel;
                        // Both the stored preference and the global are restored so later tests
                        // start from the same level.
                        Preferences.CheckUserlevel = before;
                        Globals.selUserLevel = (UserLevels)before;
                        main.BeginInvoke((Action)main.Close);
                    };
                    Application.Run(main);
                }
            });
            Assert.Equal("User Level: Essential", label);
            Assert.Equal((int)UserLevels.Essential, stored);
            Assert.True(clear, "the update bar covers the user-level label");
        }

        [Fact]
        public void ExitKeepsTheWindowSizeForTheNextStart()
        {
            ShippedDefinitions.New(6, 0, new ModuleCollection());
            var old = Properties.Settings.Default.Size;
            var opened = new System.Collections.Generic.List<System.Drawing.Size>();
            OnSta(() =>
            {
                Globals.SetWorkingDirectory();
                using (var timer = CloseReleaseNotes())
                    foreach (var size in new[] { new System.Drawing.Size(900, 600), old })
                    {
                        // Reload rereads the saved settings and drops unsaved in-memory changes,
                        // so each window opens with what the previous exit persisted.
                        Properties.Settings.Default.Reload();
                        var main = MainWithoutUpdates();
                        main.Shown += (s, e) =>
                        {
                            // Pass one sets 900×600 and exits. Pass two then records the opened
                            // size as opened[1], expected to be 900×600, and exits at the old
                            // size, which puts it back.
                            opened.Add(main.Size);
                            main.Size = size;
                            // The loop ends only if the exit item closes the window, and queuing
                            // the click lets Shown return first.
                            main.BeginInvoke((Action)Field<ToolStripMenuItem>(main, "exitToolStripMenuItem").PerformClick);
                        };
                        Application.Run(main);
                    }
            });
            // opened[0] is left unchecked because it depends on whatever size was saved before the
            // test.
            Assert.Equal(new System.Drawing.Size(900, 600), opened[1]);
        }
    }
}
