using System.ComponentModel;
using System.Threading.Tasks;

namespace OBNOVO.Updating
{
    /// <summary>
    /// Downloads the firmware folder with a FolderUpdator
    /// </summary>
    static class FirmwareUpdator
    {
        public static Task<bool> IsUpdateAvailableAsync(string url)
        {
            return new FolderUpdator(url, Globals.GetFirmwareDirectory()).IsUpdateAvailableAsync();
        }

        public static Task<string> DownloadAsync(string url, ProgressChangedEventHandler progressHandler, string localDir, bool overwrite)
        {
            return new FolderUpdator(url, localDir, overwrite).DownloadAsync(progressHandler);
        }
    }
}
