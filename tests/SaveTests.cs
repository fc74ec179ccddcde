using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBNOVO.Tests
{
    /// <summary>File › Save and File › Open through the configuration form.</summary>
    [Collection("frmMain")] // frmMain's update check at start reaches the update server UpdateTests runs
    public class SaveTests
    {
        /// <summary>
        /// Runs body on an STA thread. Message boxes raised meanwhile are answered with answer and
        /// their captions collected.
        /// </summary>
        internal static void OnSta(DialogResult answer, List<string> captions, Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    ShippedDefinitions.New(6, 0, new ModuleCollection());
                    Globals.CANLib = Globals.CANLib ?? new GALLATRO.CANLib.CANLib();
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                            {
                                captions.Add(box.Text);
                                box.DialogResult = answer;
                            }
                            // A first start also shows the release notes; they are closed as a user would.
                            foreach (var notes in Application.OpenForms.OfType<ReleaseNotesForm>().ToList())
                                notes.Close();
                        };
                        timer.Start();
                        body();
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception(error.ToString(), error);
        }

        internal static void WithForm(DialogResult answer, List<string> captions, Action<frmConfig> body)
        {
            OnSta(answer, captions, () =>
            {
                using (var form = new frmConfig(null, ""))
                {
                    form.Show();
                    // Mono posts WinForms continuations (the device's completion events) to one
                    // control made on the first thread that needed it, maybe an ended test's; the
                    // form's thread stands in for the program's UI thread here (no such field on .NET).
                    var posts = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                    object before = posts?.GetValue(null);
                    posts?.SetValue(null, form);
                    try { body(form); }
                    finally { posts?.SetValue(null, before); }
                }
            });
        }

        /// <summary>
        /// Records each message box as "caption: text" (Mono's box keeps its text in msgbox_text), then
        /// closes it. Run under OnSta with the answer None, whose timer leaves the boxes to this one.
        /// </summary>
        internal static System.Windows.Forms.Timer RecordMessages(List<string> messages)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox") && f.DialogResult == DialogResult.None).ToList())
                {
                    messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// A controller with an input and an output ("Beacon"), written as a file to open; the input
        /// takes the given mode.
        /// </summary>
        internal static string StartingFile(int inputMode = 0)
        {
            var modules = new ModuleCollection();
            Module controller = ShippedDefinitions.New(6, 0, modules);
            Module input = ShippedDefinitions.New(3, 0, modules), output = ShippedDefinitions.New(5, 0, modules);
            input.moduleModeNum = inputMode;
            foreach (Module m in new[] { controller, input, output }) modules.Add(m);
            controller.AddChild(input);
            controller.AddChild(output);
            output.FriendlyName = "Beacon";
            string path = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + ".wcf");
            var none = new AddressU32Collection(MemoryTypes.NotAllocated);
            MemoryOperations.WriteExportBinary(modules, path, false, Globals.OutPutFileVersion, none, none, none, none, none, none, "", "", null, null, false);
            return path;
        }

        static Config Find(frmConfig form, string module, string config) =>
            form.modules.Single(m => m.FriendlyName == module).Settings.Concat(form.modules.Single(m => m.FriendlyName == module).Configs).Single(c => c.name == config);

        [Fact]
        public void SavedConfigurationOpensWithItsModulesSettingAndConnection()
        {
            var captions = new List<string>();
            string path = Path.Combine(Path.GetTempPath(), "saved-" + Guid.NewGuid().ToString("N") + ".wcf");
            WithForm(DialogResult.OK, captions, form =>
            {
                form.LoadConfigFile(StartingFile());
                Find(form, "Front Panel", "Configuration Name").value = "Fire Truck";
                // Add Connection from the input's producer to the output's trigger.
                typeof(frmConfig).GetMethod("AddConnectionToConsumer", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { Find(form, "Input", "Input Active"), Find(form, "Beacon", "Output Trigger"), false });
                string[] names = form.modules.Select(m => m.FriendlyName).ToArray();

                // Ctrl+S on a configuration that has a file name, then File › Open as frmMain does it.
                form.fileName = path;
                form.Save();
                uint savedCRC = form.ConfigCRC;
                form.ResetVariables();
                Assert.Empty(form.modules);
                form.LoadConfigFile(path);

                Assert.Equal(names, form.modules.Select(m => m.FriendlyName));
                Assert.Equal("Fire Truck", Find(form, "Front Panel", "Configuration Name").value);
                AddressU32 link = Assert.Single(Configuration.addresses);
                Assert.Same(Find(form, "Input", "Input Active"), link.producer);
                Assert.Same(Find(form, "Beacon", "Output Trigger"), link.consumer);
                Assert.Equal(savedCRC, form.ConfigCRC);
                Assert.True(form.saved);
            });
            Assert.Empty(captions);
            // RunTheExport leaves a numbered backup of the file it saved.
            Assert.True(File.Exists(Path.Combine(Globals.getAppDataDirectory(), "SAVE", Path.GetFileName(path) + ".BKP0")));
        }

        [Fact]
        public void NewConfigurationSavesOnlyItsOwnNote()
        {
            string path = Path.Combine(Path.GetTempPath(), "notes-" + Guid.NewGuid().ToString("N") + ".wcf");
            WithForm(DialogResult.No, new List<string>(), form =>
            {
                var settings = (settingsViewUserControl)typeof(frmConfig).GetField("settingsViewUserControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                RichTextBox box = settings.Controls.OfType<GroupBox>().Single().Controls.OfType<RichTextBox>().Single();
                Action<string> dropControllerAndNote = text =>
                {
                    // A controller dropped on the tree's root, selected and given a note.
                    DeviceTreeTests.Drop(form, 6, 0, form.tvDevice.Nodes["DeviceRoot"]);
                    form.tvDevice.SelectedNode = form.modules.Single(m => m.moduleType == 6).TreeNode;
                    box.Text = text;
                };
                dropControllerAndNote("old note");
                form.NewSetup();
                dropControllerAndNote("new note");
                form.fileName = path;
                form.Save();
                form.ResetVariables();
                form.LoadConfigFile(path);
                Assert.Equal("new note", Assert.Single(form.noteDictionary.Notes).Value);
            });
        }

        [Fact]
        public void NewSessionAfterYesWaitsForTheSaveToBeMade()
        {
            WithForm(DialogResult.Yes, new List<string>(), form =>
            {
                DeviceTreeTests.Drop(form, 6, 0, form.tvDevice.Nodes["DeviceRoot"]);
                // The Save As dialog that Yes opens is cancelled.
                var cancel = new System.Windows.Forms.Timer { Interval = 100 };
                cancel.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Save As").ToList())
                        dialog.DialogResult = DialogResult.Cancel;
                };
                cancel.Start();
                form.NewSetup();
                cancel.Stop();
                Assert.NotEmpty(form.modules);
            });
        }

        [Fact]
        public void FileWithAModuleThisVersionLacksOpensWithTheUpdateWarning()
        {
            // An input mode that no shipped definition has.
            string path = StartingFile(99);
            var captions = new List<string>();
            WithForm(DialogResult.OK, captions, form => form.LoadConfigFile(path));
            Assert.Contains("Update Recommended", captions);
        }

        [Fact]
        public void FileWithABadCrcIsRefusedAndNothingIsOpened()
        {
            string path = StartingFile();
            byte[] bytes = File.ReadAllBytes(path);
            bytes[bytes.Length / 2] ^= 0x55;
            File.WriteAllBytes(path, bytes);

            var captions = new List<string>();
            WithForm(DialogResult.No, captions, form =>
            {
                form.LoadConfigFile(path);
                Assert.Empty(form.modules);
                Assert.Equal("", form.fileName);
                Assert.False((bool)typeof(frmConfig).GetField("FileOpened", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
            });
            // The read's CRC error, then "Bad File CRC. Would you like to continue anyway?" answered No.
            Assert.Equal(new[] { "Error reading file", "Error" }, captions);
        }

        [Fact]
        public void FileShorterThanItsCrcOpensNothingWithoutAnError()
        {
            string path = Path.Combine(Path.GetTempPath(), "empty-" + Guid.NewGuid().ToString("N") + ".wcf");
            File.WriteAllBytes(path, new byte[0]);
            WithForm(DialogResult.OK, new List<string>(), form =>
            {
                // File › Open of a file with fewer bytes than its 2-byte CRC.
                form.LoadConfigFile(path);
                Assert.Empty(form.modules);
                Assert.False((bool)typeof(frmConfig).GetField("FileOpened", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
            });
            File.Delete(path);
        }
    
        [Fact]
        public void RecentEntryWhoseFileIsGoneIsRemovedWithTheProgramsMessage()
        {
            string gone = Path.Combine(Path.GetTempPath(), "gone-" + Guid.NewGuid().ToString("N") + ".wcf");
            var captions = new List<string>();
            OnSta(DialogResult.OK, captions, () =>
            {
                // A Recent list left by an earlier session.
                new MRU(Path.Combine(Globals.getAppDataDirectory(), "mru.xml"), 10).addPath(gone);
                using (var main = new frmMain(""))
                {
                    var recent = (ToolStripMenuItem)typeof(frmMain).GetField("mnuRecent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
                    recent.DropDownItems.Cast<ToolStripItem>().Single(i => (string)i.Tag == gone).PerformClick();
                    Assert.DoesNotContain(recent.DropDownItems.Cast<ToolStripItem>(), i => (string)i.Tag == gone);
                }
            });
            Assert.Equal(new[] { "File Not Found" }, captions);
            Assert.DoesNotContain(gone, new MRU(Path.Combine(Globals.getAppDataDirectory(), "mru.xml"), 10).Paths);
        }
    }
}
