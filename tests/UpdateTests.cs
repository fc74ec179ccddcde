using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using OBNOVO.Updating;
using Xunit;

namespace OBNOVO.Tests
{
    [Collection("frmMain")] // frmMain's update check at start reaches the update server UpdateTests runs
    public class UpdateTests
    {
        /// <summary>Starts the stand-in update server (stubs/update-server), which answers for updates.example.</summary>
        static Process StartServer(string served)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "update-server", "start.sh")))
                dir = Path.GetDirectoryName(dir);
            var server = Process.Start(new ProcessStartInfo("sh", $"\"{Path.Combine(dir, "stubs", "update-server", "start.sh")}\" \"{served}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.NotNull(server.StandardOutput.ReadLine());
            return server;
        }

        /// <summary>
        /// Runs body with ui standing in as the program's UI thread: Mono posts every WinForms continuation
        /// to one control, made on the first thread that needed it, which may be an ended test's (no such
        /// field on .NET). A pool thread on which the program has shown a box keeps that context, so even a
        /// download's own continuations go there; body pumps messages while it waits.
        /// </summary>
        static void PostingTo(Control ui, Action body)
        {
            var posts = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
            object before = posts?.GetValue(null);
            posts?.SetValue(null, ui);
            try { body(); }
            finally { posts?.SetValue(null, before); }
        }

        [Fact]
        public void CheckForUpdatesFindsTheSameVersionUpToDateAndOffersANewerVersionsInstaller()
        {
            string served = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string folder = Path.Combine(served, "mcsnx-config-update");
            Directory.CreateDirectory(folder);
            var mine = Version.Parse(Globals.GetThisVersion());
            string newer = new Version(mine.Major, mine.Minor + 1, 0, 0).ToString();
            string newest = new Version(mine.Major, mine.Minor + 2, 0, 0).ToString();
            File.WriteAllText(Path.Combine(folder, "filename.txt"), "mcsnx-config-install-" + newer + ".exe");
            File.WriteAllBytes(Path.Combine(folder, "mcsnx-config-install-" + newer + ".exe"), new byte[] { 0x4d, 0x5a, 7 });
            string installer = Path.Combine(Path.GetTempPath(), "mcsnx-config-install-" + newer + ".exe");
            File.Delete(installer);
            var texts = new ConcurrentQueue<string>();
            var captions = new ConcurrentQueue<string>();
            ProgressChangedEventHandler progress = (s, e) => texts.Enqueue(e.UserState as string);
            var server = StartServer(served);
            try
            {
                ShippedDefinitions.New(6, 0, new ModuleCollection());
                string[] results = new string[3];
                StartTests.OnSta(() =>
                {
                    using (var main = new frmMain(""))
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        // The question is answered Yes; the install prompt is cancelled.
                        timer.Tick += (s, e) =>
                        {
                            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox") || f.Text == "Install Software Update").ToList())
                            {
                                captions.Enqueue(box.Text);
                                // Through the box's own thread (the install prompt's is a worker's), so its modal loop wakes to the answer.
                                box.BeginInvoke((Action)(() => box.DialogResult = box.Text == "Install Software Update" ? DialogResult.Cancel : DialogResult.Yes));
                            }
                        };
                        timer.Start();
                        var uiHandle = main.Handle;
                        PostingTo(main, () =>
                        {
                            var check = typeof(frmMain).GetMethod("DoCheckForUpdates", BindingFlags.Instance | BindingFlags.NonPublic);
                            Func<string, string> checkFor = version =>
                            {
                                File.WriteAllText(Path.Combine(folder, "version.txt"), version);
                                // As UpdatesAsync runs it, on a worker thread.
                                var task = Task.Factory.StartNew(() => (Task)check.Invoke(main, new object[] { progress, false }));
                                while (!task.IsCompleted || !task.Result.IsCompleted)
                                    Application.DoEvents();
                                return task.Result.GetType().GetProperty("Result").GetValue(task.Result).ToString();
                            };
                            results[0] = checkFor(Globals.GetThisVersion());
                            results[1] = checkFor(newer);
                            // The install prompt comes from the download's completion, which the check does not wait for.
                            for (var until = DateTime.Now.AddSeconds(10); !captions.Contains("Install Software Update") && DateTime.Now < until;)
                                Application.DoEvents();
                            // A newer version whose installer the server does not have (404).
                            results[2] = checkFor(newest);
                        });
                    }
                });

                Assert.Equal("OK", results[0]);
                Assert.Contains("Software: Up to date", texts);
                Assert.Equal("Downloaded", results[1]);
                Assert.Equal(new[] { "Update WDC-NX-CONFIG?", "Install Software Update" }, captions.Distinct());
                Assert.Equal(new byte[] { 0x4d, 0x5a, 7 }, File.ReadAllBytes(installer));
                // The missing installer is not reported as downloaded.
                Assert.Equal("Timeout", results[2]);
            }
            finally
            {
                server.Kill();
                server.WaitForExit(5000);
                Directory.Delete(served, true);
                File.Delete(installer);
                File.Delete(Path.Combine(Path.GetTempPath(), "mcsnx-config-install-" + newest + ".exe"));
            }
        }

        [Fact]
        public void FolderUpdatorBringsANewerManifestsFilesFromTheUpdateServer()
        {
            string served = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string url = Globals.GetAudioDirectoryURL();
            string folder = Path.Combine(served, new Uri(url).AbsolutePath.Trim('/'));
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(local);
            // At first the manifest also names a file the server does not have (404).
            File.WriteAllText(Path.Combine(folder, "manifest.json"), "{\"TIMESTAMP\":\"20260401\",\"CURRENT\":[\"horn.bin\",\"gone.bin\"]}");
            File.WriteAllBytes(Path.Combine(folder, "horn.bin"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(local, "manifest.json"), "{\"TIMESTAMP\":\"20260301\",\"CURRENT\":[]}");

            var server = StartServer(served);
            try
            {
                // As frmMain.UpdatesAsync does for the audio folder; frmMain then copies the files
                // from the folder DownloadAsync returns.
                var audioUpdate = new FolderUpdator(url, local);
                bool available = false;
                string updated = null, withAFileMissing = "";
                StartTests.OnSta(() =>
                {
                    using (var ui = new Control())
                    {
                        ui.CreateControl();
                        PostingTo(ui, () =>
                        {
                            var check = audioUpdate.IsUpdateAvailableAsync();
                            while (!check.IsCompleted)
                                Application.DoEvents();
                            available = check.Result;
                            Func<string> download = () =>
                            {
                                var task = audioUpdate.DownloadAsync(null);
                                while (!task.IsCompleted)
                                    Application.DoEvents();
                                return task.Result;
                            };
                            // The missing file leaves no folder to copy from.
                            withAFileMissing = download();
                            File.WriteAllText(Path.Combine(folder, "manifest.json"), "{\"TIMESTAMP\":\"20260401\",\"CURRENT\":[\"horn.bin\"]}");
                            updated = download();
                        });
                    }
                });

                Assert.True(available);
                Assert.Null(withAFileMissing);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(updated, "horn.bin")));
                Assert.Contains("20260401", File.ReadAllText(Path.Combine(updated, "manifest.json")));
            }
            finally
            {
                server.Kill();
                server.WaitForExit(5000);
                Directory.Delete(served, true);
                Directory.Delete(local, true);
            }
        }
    }
}
