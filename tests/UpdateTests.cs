using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using OBNOVO.Updating;
using Xunit;

namespace OBNOVO.Tests
{
    public class UpdateTests
    {
        [Fact]
        public async Task FolderUpdatorBringsANewerManifestsFilesFromTheUpdateServer()
        {
            string served = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string url = Globals.GetAudioDirectoryURL();
            string folder = Path.Combine(served, new Uri(url).AbsolutePath.Trim('/'));
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(folder, "manifest.json"), "{\"TIMESTAMP\":\"20260401\",\"CURRENT\":[\"horn.bin\"]}");
            File.WriteAllBytes(Path.Combine(folder, "horn.bin"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(local, "manifest.json"), "{\"TIMESTAMP\":\"20260301\",\"CURRENT\":[]}");

            // The stand-in update server (stubs/update-server) answers for updates.example.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "update-server", "start.sh")))
                dir = Path.GetDirectoryName(dir);
            var server = Process.Start(new ProcessStartInfo("sh", $"\"{Path.Combine(dir, "stubs", "update-server", "start.sh")}\" \"{served}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Assert.NotNull(server.StandardOutput.ReadLine());

                // As frmMain.UpdatesAsync does for the audio folder; frmMain then copies the files
                // from the folder DownloadAsync returns.
                var audioUpdate = new FolderUpdator(url, local);
                Assert.True(await audioUpdate.IsUpdateAvailableAsync());
                string updated = await audioUpdate.DownloadAsync(null);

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
