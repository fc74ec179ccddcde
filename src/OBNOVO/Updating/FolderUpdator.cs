/*
 * Mirrors a remote folder that is described by a manifest.json containing a TIMESTAMP string and a
 * CURRENT array of relative file names under URL. IsUpdateAvailable compares the local manifest's
 * timestamp with the server's. DownloadAsync fetches the server manifest and filters its entries.
 * It then downloads the remaining files in parallel into a fixed temp folder, copies the manifest
 * in last and returns that folder without touching LocalPath. Both methods write the server
 * manifest to the same servermanifest.json in the temp directory, so overlapping calls share that
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace OBNOVO.Updating
{
    /// <summary>
    /// Class that downloads all files in a directory
    /// </summary>
    class FolderUpdator
    {
        public string URL { get; set; }
        public string LocalPath { get; set; }
        /// <summary>
        /// When false, manifest entries whose name matches a file directly in LocalPath are not
        /// downloaded.
        /// </summary>
        public bool OverwriteFiles { get; set; }
        /// <summary>
        /// When true, each file's size comes from a HEAD request, so progress is weighted by bytes.
        /// Otherwise every file counts as 1000 and all files weigh equally.
        /// </summary>
        public bool FactorFileSizeInProgress { get; set; }
        public FolderUpdator()
        {

        }

        public FolderUpdator(string url, string folderPath)
        {
            this.URL = url;
            this.LocalPath = folderPath;
        }
        public FolderUpdator(string url, string folderPath,bool overwriteFiles)
        {
            this.URL = url;
            this.LocalPath = folderPath;
            this.OverwriteFiles = overwriteFiles;
        }

        /// <summary>
        /// Determines if an update is available
        /// </summary>
        /// <returns><b>True</b> if an update is available</returns>
        public bool IsUpdateAvailable()
        {
            // Check for manifest file in local folder
            string local_manifest_path = System.IO.Path.Combine(this.LocalPath, "manifest.json");
            // With no local manifest, an update is reported without contacting the server.
            if (!System.IO.File.Exists(local_manifest_path))
            {
                return true;
            }
            // Check for manifest file in temp folder
            // Download from server and write to temp folder
            string server_manifest_temp_directory = System.IO.Path.GetTempPath();
            string server_manifest_temp_path = System.IO.Path.Combine(server_manifest_temp_directory,@"servermanifest.json");
            // Removing the old copy first makes sure the file parsed below comes from this
            // download.
            if (System.IO.File.Exists(server_manifest_temp_path))
            {
                System.IO.File.Delete(server_manifest_temp_path);
            }
            string server_manifest = "";
            try
            {
                server_manifest = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(new Uri(URL + @"manifest.json"));

                System.IO.File.WriteAllText(server_manifest_temp_path, server_manifest);
            }
            catch (Exception)
            {
                // Any download or write failure reports that no update is available.
                return false;
            }

            UInt32 local_timestamp = 0;
            using (JsonDocument lds = JsonDocument.Parse(System.IO.File.ReadAllText(local_manifest_path)))
            {
                JsonElement root = lds.RootElement;
                JsonElement timestamp = root.GetProperty("TIMESTAMP");
                local_timestamp = timestamp.GetString().ToUint();
            }
            UInt32 server_timestamp = 0;
            using (JsonDocument lds = JsonDocument.Parse(System.IO.File.ReadAllText(server_manifest_temp_path)))
            {
                JsonElement root = lds.RootElement;
                JsonElement timestamp = root.GetProperty("TIMESTAMP");
                server_timestamp = timestamp.GetString().ToUint();
            }

            // Only a strictly newer server timestamp counts; local "100" with server "101" returns
            // true, while equal values return false.
            return (local_timestamp < server_timestamp);
        }

        /// <summary>
        /// Determines if an update is available
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsUpdateAvailableAsync()
        {
            // Runs the blocking check on a thread-pool thread.
            return await Task.Run(() => IsUpdateAvailable());
        }

        /// <summary>
        /// Downloads all files to a temporary location.  Returns null if there was an error
        /// </summary>
        /// <param name="ProgressHandler">Callback the subscriber receives the ProgressPercentage and Text of the download.</param>
        /// <returns>The temporary folder holding the downloaded files</returns>
        public async Task<string> DownloadAsync(ProgressChangedEventHandler ProgressHandler)
        {
            string serverManifestDirectory = System.IO.Path.GetTempPath();
            string serverManifestPath = System.IO.Path.Combine(serverManifestDirectory, @"servermanifest.json");
            if (System.IO.File.Exists(serverManifestPath))
            {
                System.IO.File.Delete(serverManifestPath);
            }
            string serverManifest = "";
            // Off this thread: under Mono the caller may resume on the UI thread, which the download would block.
            serverManifest = await Task.Run(() => new WebClient { Encoding = Encoding.UTF8 }.DownloadString(new Uri(URL + @"manifest.json")));
            System.IO.File.WriteAllText(serverManifestPath, serverManifest);
            List<string> serverManifestItems = new List<string>();
            using (JsonDocument lds = JsonDocument.Parse(System.IO.File.ReadAllText(serverManifestPath)))
            {
                JsonElement root = lds.RootElement;
                // CURRENT must be an array of strings; each string is a path relative to URL.
                JsonElement items = root.GetProperty("CURRENT");
                for (int i = 0; i < items.GetArrayLength(); i++)
                {
                    serverManifestItems.Add(items[i].GetString());
                }
            }
            string tmpDirectory = System.IO.Path.Combine(serverManifestDirectory,@"tmpnxfolder");
            // Drops empty and rooted entries and any entry that resolves outside tmpDirectory,
            // such as "../x.dll". Every kept file is therefore written inside the temp folder.
            serverManifestItems.RemoveAll(x => !IsWithinFolder(tmpDirectory, x));
            if (this.OverwriteFiles == false)
            {
                // Only top-level files of LocalPath are compared, by bare file name. An entry with
                // a subfolder, such as "sub/a.dll", never matches because GetFileName yields
                // "a.dll".
                for (int i = 0; i < serverManifestItems.Count; i++)
                {
                    string localMatch =
                        System.IO.Directory.GetFiles(this.LocalPath).
                            SingleOrDefault(x => System.IO.Path.GetFileName(x) == serverManifestItems[i]);
                    if(localMatch != null)
                    {
                        // Decrementing after RemoveAt keeps i on the item that slid into the
                        // removed slot.
                        serverManifestItems.RemoveAt(i--);
                    }
                }
            }
            ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(0, "Preparing..."));
            // Each slot lines up by index with serverManifestItems and with the index passed to
            // DownloadFileAsync.
            long[] serverFileSizes = new long[serverManifestItems.Count()];
            try
            {
                int idx = 0;
                foreach (string fn in serverManifestItems)
                {
                    if (this.FactorFileSizeInProgress)
                    {
                        using (var client = new HttpClient())
                        {
                            var request = new HttpRequestMessage(HttpMethod.Head, new Uri(URL + fn));
                            using (var response = await client.SendAsync(request))
                            {
                                // A non-success HEAD response leaves the slot at 0, so that file
                                // adds nothing to the total.
                                if (response.IsSuccessStatusCode)
                                {
                                    serverFileSizes[idx] += (long)response.Content.Headers.ContentLength;
                                }
                            }
                        }
                    }
                    else
                    {
                        serverFileSizes[idx] = 1000;
                    }
                    idx++;
                }
            }
            catch (Exception ex) //Should an exception occur during async downloading then we provide a 100 percentage as its complete and contain the err in the text.
            {
                ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(100, "ERROR: " + ex.Message));
                return null;
            }
            long totalsize = 0;
            foreach (long l in serverFileSizes)
                totalsize += l;

            // The previous run's folder is wiped recursively so no stale files appear in the
            // result.
            if (System.IO.Directory.Exists(tmpDirectory))
            {
                System.IO.Directory.Delete(tmpDirectory, true);
            }

            System.IO.Directory.CreateDirectory(tmpDirectory);

            List<Task> dlTasks = new List<Task>();
            long[] serverFileDownloadedSizes = new long[serverFileSizes.Length];

            ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(0, "Downloading..."));
            // The sender carries a file index. That file's percent is scaled to bytes, all slots
            // are summed and the overall percent is re-reported. Example: sizes 1000 and 3000 with
            // file 1 at 50% gives 1500 of 4000, so 37%. The handler runs on several download
            // threads, and each thread writes only its own slot.
            ProgressChangedEventHandler progressHandler = (sender, e) =>
            {
                int? index = (int?)sender;
                if (index != null)
                {
                    serverFileDownloadedSizes[(int)index] = (serverFileSizes[(int)index] * e.ProgressPercentage) / 100;
                }
                long downloadedData = 0;
                for (int i = 0; i < serverFileDownloadedSizes.Length; i++)
                {
                    downloadedData += serverFileDownloadedSizes[i];
                }
                // With a zero total, for example when every HEAD failed, progress stays at 0%.
                int percent = totalsize > 0 ? (int)((downloadedData * 100) / totalsize) : 0;
                ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(percent, "Downloading..."));
            };
            for (int i = 0; i < serverManifestItems.Count; i++)
            {
                string fileUrl = URL + serverManifestItems[i];
                string file = System.IO.Path.Combine(tmpDirectory, serverManifestItems[i]);
                // All downloads start at once, with no limit on how many run in parallel.
                dlTasks.Add(DownloadFileAsync(progressHandler, i, fileUrl, file));
            }

            try
            {
                // WhenAll rethrows the first failed download, and its message becomes the error
                // text.
                await Task.WhenAll(dlTasks);
            }
            catch (Exception ex)
            {
                ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(100, "ERROR: " + ex.Message));
                return null;
            }

            ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(100, "Finishing..."));

            // Copying the manifest last means a returned folder carries the new TIMESTAMP only
            // after every download has succeeded.
            System.IO.File.Copy(serverManifestPath, System.IO.Path.Combine(tmpDirectory, @"manifest.json"));

            ProgressHandler?.Invoke(null, new ProgressChangedEventArgs(100, "Complete"));

            return tmpDirectory;
        }

        /// <summary>
        /// The root gets exactly one trailing separator before the prefix test, so a sibling like
        /// "..\tmpnxfolder2\a" does not pass as inside "tmpnxfolder". The comparison ignores case.
        /// </summary>
        private static bool IsWithinFolder(string folder, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath) || System.IO.Path.IsPathRooted(relativePath))
                return false;
            try
            {
                string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, relativePath));
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A path that GetFullPath rejects is treated as outside the folder.
                return false;
            }
        }

        /// <summary>
        /// Downloads a single file
        /// </summary>
        /// <param name="url">The file path</param>
        /// <param name="file">Where to save the dowloaded file</param>
        /// <param name="progress">Progress report</param>
        /// <returns></returns>
        private static async Task DownloadFileAsync(ProgressChangedEventHandler progress, int index, string url, string file)
        {
            // Each file reports 0% first, which resets its slot before any bytes arrive.
            progress?.Invoke(index, new ProgressChangedEventArgs(0, null));

            //download the file to local disk
            await Task.Run(() =>
            {
                // The lambda's names are swapped: "e" holds the WebClient and "sender" holds the
                // event args. Those args are passed on as a ProgressChangedEventArgs tagged with
                // this file's index.
                DownloadProgressChangedEventHandler dt = (e, sender) =>
                {
                    progress(index, sender);
                };
                WebClient wc = new WebClient();
                wc.DownloadProgressChanged += dt;
                Exception error = null;
                bool completed = false;
                // Captures the error and the completion flag for the polling loop below.
                wc.DownloadFileCompleted += (s, args) =>
                {
                    error = args.Error;
                    completed = true;
                };
                wc.Encoding = System.Text.Encoding.UTF8;
                wc.DownloadFileAsync(new Uri(url), file);
                // Blocks this pool thread, polling every 100 ms until the completion event fires,
                // then rethrows any download error so the task faults.
                while (wc.IsBusy || !completed)
                    System.Threading.Thread.Sleep(100);
                if (error != null)
                    throw error;
            });
            // Forces this file's slot to 100% in case the last WebClient progress event reported
            // less.
            progress?.Invoke(index, new ProgressChangedEventArgs(100, null));
        }
    }
}
