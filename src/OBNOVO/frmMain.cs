/*
 * Acts as the MDI main window of the configuration editor and hosts a single frmConfig child, kept
 * in childForm, which most menu handlers act on. The constructor first mirrors bundled files into
 * the working files directory, then sets up the recent-files list, preferences, user level and the
 * CANLib paths, and loads the CANLib XML. Once the window is shown, UpdatesAsync runs on a pool
 * thread and works through a fixed sequence: software, firmware, audio, siren, icons, then CANLib,
 * reporting progress on the update bar. frmMain_Load restores the saved window state and calls
 * LoadFrmConfig, which creates or reuses the child, so handlers that touch childForm depend on
 * Load having run. Locking stores a SHA-256 hex hash in Globals.password, and closing saves the
 * window layout before asking about unsaved work.
 */
using System;
using System.Collections.Generic;//for List<>
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GALLATRO;
using GALLATRO.Controls;
using GALLATRO.Tools;
using OBNOVO.Updating;


namespace OBNOVO
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// The one frmConfig child. LoadFrmConfig assigns it, and frmMain_Load calls LoadFrmConfig
        /// at startup. Menu handlers dereference this field without a null check, so they rely on
        /// that call having already run.
        /// </summary>
        private frmConfig childForm = null;

        /// <summary>
        /// The user-level menu item that is currently checked. The dropdown handler unchecks it
        /// before it checks the new item, so only one level shows a check mark at a time.
        /// </summary>
        private ToolStripMenuItem selectedUserLevelItem;
        

        /// <summary>
        /// The path passed to the constructor. It is held until frmMain_Load passes it to
        /// LoadFrmConfig; an empty value opens a blank child with no file loaded.
        /// </summary>
        private string FileNameArg = "";
        /// <summary>
        /// Application data directory, resolved once when the form is created; the recent-files
        /// store mru.xml is kept here.
        /// </summary>
        private string SettingsDir = Globals.getAppDataDirectory();
        /// <summary>
        /// The constructor replaces this instance with one bound to mru.xml and the Recent menu, so
        /// only that second instance is used afterwards.
        /// </summary>
        private MRU mru = new MRU();
        /// <summary>
        /// Instance whose Report method the Support Documentation menu item calls with the assembly
        /// version.
        /// </summary>
        private branelorSupportReport.branelorSupport SupportDoc = new branelorSupportReport.branelorSupport();
        
        private string SWDownloadedVersion = "1.0.0.0";

        // UI controls for restart prompt after CANLIB update
        private Button btnRestartNow = null;
        /// <summary>
        /// Fallback restart controls built in code by ShowRestartButton. They are built only when
        /// the designer's btnRestart or lblCanUpdated is missing, so they can stay null for the
        /// life of the form.
        /// </summary>
        private Label lblCanLibUpdated = null;

        // Track when CANLIB update completes to show restart button only after update
        private bool canLibUpdateCompleted = false;
        /// <summary>
        /// Start of the change range shown by ShowCanLibUpdatePrompt. It is captured after a
        /// successful CANLib download but before ReadXML reloads the library, from the last
        /// recorded update time or else the old library timestamp.
        /// </summary>
        private DateTime? canLibPreviousTimestamp = null;
        // Set to true to always show the restart UI for debugging/visibility checks
        private const bool ForceShowCanLibRestartUIForTesting = false;

        // Layout the restart UI vertically centered within the menu strip
        private void LayoutCanLibRestartUI()
        {
            // Prefers the designer controls and falls back to the programmatic ones. If neither a
            // button nor a label exists, there is nothing to position and the method returns.
            Button btn = btnRestart ?? btnRestartNow;
            Label lbl = lblCanUpdated ?? lblCanLibUpdated;
            if (btn == null || lbl == null)
                return;

            // Used only when userLeveLbl gives no usable anchor; gap is the spacing kept between
            // the button, the label and userLeveLbl.
            const int rightMargin = 10;
            const int gap = 6;
            const int minHeight = 20;

            // Button height: fill most of the menu strip height, but keep it readable
            btn.Height = Math.Max(minHeight, (menuStrip?.Height ?? minHeight) - 4);
            // With the designer's 24-pixel menu strip, the height is Max(20, 24 - 4) = 20 at Top
            // 2. A 13-pixel label then gets Top 2 + (20 - 13) / 2 = 5, using integer division.
            btn.Top = 2;

            // Label can stay its natural height; vertically center it relative to the button
            lbl.Top = btn.Top + (btn.Height - lbl.Height) / 2;

            // Anchor from the top-right: right edge is 10px from the window edge
            int rightAnchorX = userLeveLbl.Left - gap;
            // Guards against userLeveLbl sitting at or near the left edge, for example when it has
            // not been laid out yet. In that case the right edge falls back to 10 pixels inside
            // the client area.
            if (rightAnchorX <= 0)
                rightAnchorX = ClientSize.Width - rightMargin;

            // Worked example: userLeveLbl.Left 813 gives an anchor of 807, so a 75-wide button
            // sits at 732 and an 86-wide label at 732 - 6 - 86 = 640.
            btn.Left = rightAnchorX - btn.Width;
            lbl.Left = btn.Left - gap - lbl.Width;
        }
        /// <summary>
        /// Hides both the designer and the programmatic restart controls. The constructor calls it
        /// right after InitializeComponent, and UpdatesAsync calls it again on the UI thread after
        /// a CANLib update. The null checks are needed because the programmatic pair may never have
        /// been built.
        /// </summary>
        private void HideCanLibRestartUI()
        {
            if (btnRestart != null)
                btnRestart.Visible = false;
            if (lblCanUpdated != null)
                lblCanUpdated.Visible = false;

            // Hide legacy/programmatic UI as well
            if (btnRestartNow != null)
                btnRestartNow.Visible = false;
            if (lblCanLibUpdated != null)
                lblCanLibUpdated.Visible = false;
        }

        /// <summary>
        /// Exposes the designer's software-update progress bar, which starts hidden. The setter
        /// only replaces the field reference; the control already added to Controls stays where it
        /// is.
        /// </summary>
        public TextProgressBar textProgressSWBar_update
        {
            get { return _textProgressSWBar_Update; }
            set { _textProgressSWBar_Update = value; }
        }

        // Global user level update
        private void Globals_UserLevelChanged(object sender, EventArgs e)
        {
            // Rebuilds the label text from scratch each time Globals raises UserLevelChanged. The
            // constructor instead appends the level to the designer's initial "User level: " text.
            userLeveLbl.Text = "User Level: " + Globals.selUserLevel.ToString();
        }

        /// <summary>
        /// The order of steps matters. The files directory is mirrored before any path built on it
        /// is used, InitializeComponent runs before the recent-files list because that list needs
        /// mnuRecent, and preferences are read before the user level is taken from them. The CANLib
        /// paths are all set before ReadXML.
        /// </summary>
        public frmMain(string file = "")
        {
            // Set up target file directory structure for application running
            this.SetupFilesDirectoryStructure();

            //Icon Setting
            this.Icon = Globals.GetAppIcon();

            FileNameArg = file;

            // Creates the designer controls; every line after this that touches a menu item or
            // label needs them to exist.
            InitializeComponent();
            // Hides any restart controls so a fresh start never shows the restart prompt.
            HideCanLibRestartUI();
            // Overrides the designer's Maximized setting; frmMain_Load applies the saved state
            // later.
            WindowState = FormWindowState.Normal;

            // Rebinds the recent-files list to the mru.xml file in the settings directory and to
            // the Recent menu, which exists only after InitializeComponent.
            this.mru = new MRU(Path.Combine(SettingsDir, "mru.xml"), 10, mnuRecent);
            // Subscribes to file selection before the first menu rebuild, so entries shown from
            // the start already open files when clicked.
            init_mru();

            // Build version used only to compose the window title below.
            string ver = Globals.GetThisVersion();

            // Essential is the initial checked level and is recorded, so the first dropdown click
            // unchecks it.
            essentialUserToolStripMenuItem.Checked = true;
            selectedUserLevelItem = essentialUserToolStripMenuItem;

            // Must run before CheckUserlevel is read here and before UpdatesAsync reads
            // CheckUpdates and CheckCanUpdates.
            Preferences.ReadPreferencesIntoList();

            // Creates a new shared CANLib in Globals; other forms reach the library through this
            // instance.
            Globals.CANLib = new GALLATRO.CANLib.CANLib();
            // The profile and timestamp files sit under the executable directory, the files
            // directory and a CANLib folder. If GetFilesDirectoryPath returns an absolute path,
            // Path.Combine drops the executable directory and uses that path as the root.
            Globals.CANLib.CANLibFilePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Globals.GetFilesDirectoryPath(), "CANLib", "canlib_profile_BRANELOR_FDCAN.xml");
            Globals.CANLib.TimestampFilePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Globals.GetFilesDirectoryPath(), "CANLib", "timestamp_BRANELOR_FDCAN.xml");
            Globals.CANLib.CANLibTimestampURL = "https://updates.example/canlib/timestamp_BRANELOR_FDCAN.xml";
            Globals.CANLib.CANLibURL = "https://updates.example/canlib/canlib_profile_BRANELOR_FDCAN.xml";
            // The CANLib log goes to the application data directory rather than the files
            // directory.
            Globals.CANLib.LogFilePath = Path.Combine(Globals.getAppDataDirectory(), "canlog.txt");

            // Loads the local profile at startup; UpdatesAsync calls this again after downloading
            // a new profile.
            Globals.CANLib.ReadXML();

            // Casts the stored integer preference to UserLevels and appends its name to the
            // designer's "User level: " text.
            Globals.selUserLevel = (UserLevels)Preferences.CheckUserlevel;
            userLeveLbl.Text = userLeveLbl.Text + Globals.selUserLevel.ToString();
            // The designer hides the User levels menu, so this handler runs only if that menu is
            // made visible elsewhere.
            userLevelsToolStripMenuItem.DropDownItemClicked += UserLevelsToolStripMenuItem_DropDownItemClicked;

            // Subscribe to global user level change event to update title bar
            Globals.UserLevelChanged += Globals_UserLevelChanged;

            string txt = "";
            // Unlock is offered only when a password hash is already held in Globals.
            if (Globals.password == null)
                UnlockMenuItem.Enabled = false;
            else
                UnlockMenuItem.Enabled = true;

            txt = "RELEASE VERSION: " + string.Format("Build {0}", ver);
            openSolutionFileToolStripMenuItem.Visible = false;
            exportV2toolStripMenuItem.Visible = true;


            // txt is always non-empty at this point, so the title becomes the application name, a
            // space, and the release text.
            if (txt != null && txt != "")
                this.Text = ApplicationSettingsHelper.ApplicationName + " " + txt;
            else
                this.Text = ApplicationSettingsHelper.ApplicationName;

            // Debug reset of these assets for testing
            TextAsset.LoadAssetList(false);

            // Defers the update checks to Shown, so the window appears before any network work
            // starts.
            this.Shown += FrmMain_Shown;
        }

        private void FrmMain_Shown(object sender, EventArgs e)
        {
            // Defer update check until after the window is shown and the UI thread is idle
            // The bar's handle is made here, on the UI thread: Mono's InvokeRequired is false before
            // it exists, so ThreadSafe would otherwise create it on the worker thread.
            var progressBarHandle = textProgressBar_update.Handle;
            // Runs the update sequence on a pool thread. Inside it, controls are changed only
            // through the ThreadSafe helpers or through Invoke.
            Task.Run(() => UpdatesAsync());
        }

        private void DebugGhostCheck_Click(object sender, EventArgs e)
        {
            // Passes the ghost-node check on to the child form.
            childForm.CheckAndWarnForGhostNodes();
        }

        private void UserLevelsToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

            // The cast holds because all three items in this dropdown are ToolStripMenuItem
            // instances.
            ToolStripMenuItem item = (ToolStripMenuItem)e.ClickedItem;
            // Only the three level items act here; any other clicked item is ignored.
            if (item == essentialUserToolStripMenuItem || item == intermediateUserToolStripMenuItem || item == advancedUserToolStripMenuItem)
            {
                if (selectedUserLevelItem != null)
                    selectedUserLevelItem.Checked = false;
                item.Checked = true;
                selectedUserLevelItem = item;

                // The Tag string holds the level number. For example, Intermediate's Tag "5" is
                // parsed to 5 and cast to UserLevels. A Tag that is not numeric makes Int32.Parse
                // throw.
                int level = Int32.Parse(item.Tag.ToString());
                Globals.selUserLevel = (UserLevels)level;
                // Reloads the child's settings view so it reflects the new level.
                childForm.reloadSettingsView();
            }

        }

        /// <summary>
        /// Only the programmatic restart button is re-laid out here; the designer controls keep
        /// their place through their top-right Anchor.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            Size = new System.Drawing.Size(500, 300);
            // Re-layout restart UI so it remains anchored to the window's right edge during resize
            if (btnRestartNow != null && btnRestartNow.Visible)
                LayoutCanLibRestartUI();
        }

        /// <summary>
        /// Mirrors the bundled Files/&lt;subdirectory&gt; tree under the application directory into
        /// the working files directory. A config.json file in the target records which application
        /// version did the copy. When that record differs from the running version, the target is
        /// deleted and rebuilt. Otherwise only missing files are copied, so files already in the
        /// target are left unchanged while the version stays the same.
        /// </summary>
        private void SetupFilesDirectoryStructure()
        {
            // Paths
            string targetDirectory = Globals.GetFilesDirectoryPath();
            string sceSourceDirectory = Path.Combine(Globals.GetApplicationDirectory(),
                                                                   "Files",
                                                                   Globals.GetFilesSubDirectoryName());
            // When the working directory is the bundled one itself, there is nothing to copy and
            // no config.json is written.
            if (targetDirectory == sceSourceDirectory) return;

            // Current version
            Version thisVersion = new Version();
            // If parsing fails, TryParse sets thisVersion to null, replacing the 0.0 default. A
            // null version is then both compared and written to config.json.
            Version.TryParse(Globals.GetThisVersion(), out thisVersion);

            // Read config json in target directory
            string configFilePath = Path.Combine(targetDirectory, "config.json");
            // A missing config.json means a first run or a wiped directory; the copy then goes
            // ahead without any deletion.
            if (File.Exists(configFilePath))
            {
                var json = File.ReadAllText(configFilePath);
                var configFile = JsonSerializer.Deserialize<configFile>(json);
                if (configFile.appInstalledVersion != thisVersion)
                {
                    Directory.Delete(targetDirectory, true); // Will be re-created below
                }
            }

            // Create directory structure
            foreach (var dirPath in Directory.EnumerateDirectories(sceSourceDirectory, "*", SearchOption.AllDirectories))
            {
                // Maps each source path into the target tree by replacing the source prefix.
                // Replace changes every occurrence of that prefix in the path string.
                string targetDirPath = dirPath.Replace(sceSourceDirectory, targetDirectory);
                // Directories are created first so each File.Copy below has a destination folder.
                if (!Directory.Exists(targetDirPath)) Directory.CreateDirectory(targetDirPath);
            }

            // Copy files from source to target directory
            foreach (var filePath in Directory.EnumerateFiles(sceSourceDirectory, "*.*", SearchOption.AllDirectories))
            {
                string targetFilePath = filePath.Replace(sceSourceDirectory, targetDirectory);
                // Copies only files missing from the target. After a version-triggered delete
                // every file is missing, so all are copied again.
                if (!File.Exists(targetFilePath)) File.Copy(filePath, targetFilePath, true);
            }

            // Write config json
            var configFileObj = new configFile()
            {
                appInstalledVersion = thisVersion // Set the version of the application installed in the target directory
            };
            // Stamps the target with the running version once the copy is done, so the next start
            // with the same version skips the delete.
            var installedJson = JsonSerializer.Serialize(configFileObj);
            File.WriteAllText(configFilePath, installedJson);
        }

        /// <summary>
        /// Runs each update stage in a fixed order, sharing one progress bar. The software check
        /// runs only when preferences allow it. Firmware follows only when that check returns OK.
        /// Audio, siren and icons are always tried. CANLib is tried when its own preference is on.
        /// Each file stage catches its own exceptions and shows them in a message box, so one
        /// failing stage does not stop the next.
        /// </summary>
        private async void UpdatesAsync()
        {
            // Shows the update bar for the whole run; the last line of this method hides it again.
            ThreadSafe.SetVisibility(textProgressBar_update, true);

            // Shared reporter: the text is replaced only when UserState is not null, while the
            // percentage is always applied.
            ProgressChangedEventHandler dlProg = (sender, e) =>
            {
                if (e.UserState != null)
                    ThreadSafe.SetText(textProgressBar_update, e.UserState as string);

                ThreadSafe.SetValue(textProgressBar_update, e.ProgressPercentage);
            };

            // Stays NotDone when software checks are turned off, and that also skips the firmware
            // stage below.
            UpdateResultEnum swUpdateResult = UpdateResultEnum.NotDone;
            if (Preferences.CheckUpdates == true)
                swUpdateResult = await DoCheckForUpdates(dlProg);


            // Firmware runs only on OK, which DoCheckForUpdates returns when the software is up to
            // date or after the install prompt for an already downloaded installer. Downloaded,
            // Cancelled, Timeout, Error and NotDone all skip it.
            if (swUpdateResult == UpdateResultEnum.OK)
            {
                try
                {
                    if (await Updating.FirmwareUpdator.IsUpdateAvailableAsync(Globals.GetFirmwareDirectoryURL()))
                    {
                        string localFirmwareDirectory = Globals.GetFirmwareDirectory();
                        // DownloadAsync returns a directory holding the fetched files, or null;
                        // the files are then copied into the local firmware directory.
                        string updatedFirmwareDirectory = await Updating.FirmwareUpdator.DownloadAsync(Globals.GetFirmwareDirectoryURL(), dlProg, localFirmwareDirectory, false);
                        if (updatedFirmwareDirectory != null && Directory.Exists(updatedFirmwareDirectory))
                        {
                            // Firmware files can be in root or bin sub-directory
                            foreach (var firmwareSourceFilePath in Directory.GetFiles(updatedFirmwareDirectory))
                            {
                                // Only files directly inside the returned directory are copied,
                                // each one overwriting the local file with the same name.
                                var firmwareTargetFilePath = Path.Combine(localFirmwareDirectory, Path.GetFileName(firmwareSourceFilePath));
                                File.Copy(firmwareSourceFilePath, firmwareTargetFilePath, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Firmware Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }


            ProgressChangedEventHandler optionalFilesProg = null;
            #region DownloadWav - NEW

            string genName = "Audio: ";
            // The lambda captures the genName variable rather than its current value. Reassigning
            // it before each stage therefore changes the prefix to "Audio: ", then "Siren: ", then
            // "Icons: ", all through this one handler.
            optionalFilesProg = (sender, e) =>
            {
                if (e.UserState != null)
                    ThreadSafe.SetText(textProgressBar_update, genName + e.UserState);
                ThreadSafe.SetValue(textProgressBar_update, e.ProgressPercentage);
            };
            // Pairs the remote audio folder with the local play directory; this instance's
            // DownloadAsync takes only the progress handler.
            FolderUpdator audioUpdate = new FolderUpdator(Globals.GetAudioDirectoryURL(), Globals.GetAudioPlayDirectory());
            try
            {
                // Resets the bar to 0 and shows "Audio: Checking..." before the network call.
                optionalFilesProg?.Invoke(this, new ProgressChangedEventArgs(0, "Checking..."));

                if (await audioUpdate.IsUpdateAvailableAsync())
                {
                    string localFirmwareDirectory = Globals.GetAudioPlayDirectory();
                    string updatedAudioDirectory = await audioUpdate.DownloadAsync(optionalFilesProg);
                    // A null or missing download directory leaves the local audio files unchanged.
                    if (updatedAudioDirectory != null && Directory.Exists(updatedAudioDirectory))
                    {
                        foreach (var firmwareSourceFilePath in Directory.GetFiles(updatedAudioDirectory))
                        {
                            var firmwareTargetFilePath = Path.Combine(localFirmwareDirectory, Path.GetFileName(firmwareSourceFilePath));
                            File.Copy(firmwareSourceFilePath, firmwareTargetFilePath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Audio Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            #endregion
            #region DownloadSiren - NEW
            genName = "Siren: ";
            // Same pattern as audio, with the siren URL and play directory and an extra true
            // argument passed to the FolderUpdator.
            FolderUpdator sirenUpdate = new FolderUpdator(Globals.GetSirenDirectoryURL(), Globals.GetSirenPlayDirectory(), true);
            try
            {
                // With genName now "Siren: ", this shows "Siren: Checking...".
                optionalFilesProg?.Invoke(this, new ProgressChangedEventArgs(0, "Checking..."));

                if (await sirenUpdate.IsUpdateAvailableAsync())
                {
                    string localFirmwareDirectory = Globals.GetSirenPlayDirectory();
                    string updatedSirenDirectory = await sirenUpdate.DownloadAsync(optionalFilesProg);
                    if (updatedSirenDirectory != null && Directory.Exists(updatedSirenDirectory))
                    {
                        foreach (var firmwareSourceFilePath in Directory.GetFiles(updatedSirenDirectory))
                        {
                            var firmwareTargetFilePath = Path.Combine(localFirmwareDirectory, Path.GetFileName(firmwareSourceFilePath));
                            File.Copy(firmwareSourceFilePath, firmwareTargetFilePath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Siren Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion

            #region DownloadIcons - NEW
            genName = "Icons: ";
            // Icons use the NX icon URL and directory; the rest of the stage matches the audio
            // stage.
            FolderUpdator iconUpdate = new FolderUpdator(Globals.GetNXIconDirectoryURL(), Globals.GetNXIconsDirectory());

            try
            {
                optionalFilesProg?.Invoke(this, new ProgressChangedEventArgs(0, "Checking..."));

                if (await iconUpdate.IsUpdateAvailableAsync())
                {
                    string localFirmwareDirectory = Globals.GetNXIconsDirectory();
                    string updatedIconDirectory = await iconUpdate.DownloadAsync(optionalFilesProg);
                    
                    if (updatedIconDirectory != null && Directory.Exists(updatedIconDirectory))
                    {
                        
                        foreach (var firmwareSourceFilePath in Directory.GetFiles(updatedIconDirectory))
                        {
                            var firmwareTargetFilePath = Path.Combine(localFirmwareDirectory, Path.GetFileName(firmwareSourceFilePath));
                            File.Copy(firmwareSourceFilePath, firmwareTargetFilePath, true);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Icons Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion

            // Posted before the preference check, so the bar shows "CANLib: Check..." even when
            // CANLib updates are turned off.
            dlProg?.Invoke(this, new ProgressChangedEventArgs(0, "CANLib: Check..."));
            if (Preferences.CheckCanUpdates == true)
            {
                // Off this thread as well: its timestamp download would block the UI thread under Mono.
                if (await Globals.CANLib.IsUpdateAvailableAsync() == true)
                {
                    dlProg?.Invoke(this, new ProgressChangedEventArgs(0, "CANLib: Updating..."));
                    // Adapts the download callback to dlProg. DownloadProgressChangedEventArgs
                    // derives from ProgressChangedEventArgs, so the event arguments are passed on
                    // unchanged.
                    DownloadProgressChangedEventHandler callBack = (sender, e) =>
                    {
                        if (dlProg != null)
                        {
                            dlProg(sender, e);
                        }
                    };
                    // Off this thread: under Mono it may be the UI thread, which GetUpdate's wait would block.
                    if (await Globals.CANLib.GetUpdateAsync(callBack))
                    {
                        // Remember the current timestamp to show a meaningful difference later
                        canLibPreviousTimestamp = Preferences.LastCanLibUpdateTime ?? Globals.CANLib.LibraryTimeStamp;

                        // Emit UI progress for reading XML
                        dlProg?.Invoke(this, new ProgressChangedEventArgs(0, "CANLib: Reading..."));
                        // Reloads the profile that was just downloaded into Globals.CANLib before
                        // the child form is asked to refresh.
                        Globals.CANLib.ReadXML();

                        // Record the update time (UTC) to avoid repeated prompts
                        Preferences.LastCanLibUpdateTime = DateTime.UtcNow;

                        // Enable the restart button and mark update complete
                        canLibUpdateCompleted = true;
                        // Ensure any legacy/programmatic UI is hidden before showing prebuilt UI
                        if (this.InvokeRequired)
                        {
                            // This code may be running on a pool thread, so the hide call is
                            // marshalled to the UI thread that owns the controls.
                            this.Invoke((Action)(() => HideCanLibRestartUI()));
                        }
                        else
                        {
                            HideCanLibRestartUI();
                        }

                        // Refresh config to notify users and highlight changes, if config is loaded
                        if (childForm != null)
                        {
                            // Lets an open configuration show the changed library; it is skipped
                            // when no child exists yet.
                            childForm.RefreshCanlib();
                        }
                    }
                    dlProg?.Invoke(this, new ProgressChangedEventArgs(0, "CANLib: Error"));
                }
            }

            // Hides the bar once every stage has run.
            ThreadSafe.SetVisibility(textProgressBar_update, false);
        }

        /// <summary>
        /// Starts a new process from the same executable and then exits. If the start throws, the
        /// error is shown and the current instance keeps running.
        /// </summary>
        private void RestartApplication()
        {
            try
            {
                // Start a new instance of the application
                System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
                
                // Close the current instance
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error restarting application: {ex.Message}", "Restart Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnRestart_Click(object sender, EventArgs e)
        {
            // Click handler of the designer's Restart Now button.
            RestartApplication();
        }

        /// <summary>
        /// Does nothing until a CANLib update has completed. If the designer button and label
        /// exist, they are shown, raised and laid out. Otherwise the programmatic pair is built
        /// once and reused on later calls.
        /// </summary>
        private void ShowRestartButton()
        {
            // Only show after CANLIB update has actually completed
            if (!canLibUpdateCompleted)
                return;

            // If the prebuilt Designer UI exists, use it and avoid creating legacy/programmatic controls
            if (btnRestart != null && lblCanUpdated != null)
            {
                btnRestart.Visible = true;
                lblCanUpdated.Visible = true;
                btnRestart.BringToFront();
                lblCanUpdated.BringToFront();
                LayoutCanLibRestartUI();
                return;
            }

            // Create Restart button if not created yet
            if (btnRestartNow == null)
            {
                btnRestartNow = new Button();
                btnRestartNow.Text = "Restart Now";
                btnRestartNow.Width = 90;
                btnRestartNow.FlatStyle = FlatStyle.Flat;
                btnRestartNow.FlatAppearance.BorderSize = 1;
                btnRestartNow.Font = new System.Drawing.Font("Arial", 8, FontStyle.Regular);

                // Wire click
                btnRestartNow.Click += btnRestartNow_Click;

                // Style: gray background with white text
                btnRestartNow.BackColor = System.Drawing.Color.Gray;
                // Copies userLeveLbl's text colour so the button matches the menu-bar labels,
                // falling back to the system text colour.
                btnRestartNow.ForeColor = userLeveLbl?.ForeColor ?? SystemColors.ControlText;

                // Parent BEFORE positioning to avoid designer overrides
                if (textProgressBar_update != null && textProgressBar_update.Parent != null)
                {
                    // Added to the progress bar's parent, so the button's coordinates share the
                    // bar's frame. If the bar has no parent, the button is never added to any
                    // control.
                    textProgressBar_update.Parent.Controls.Add(btnRestartNow);
                    btnRestartNow.BringToFront();
                }
            }

            // Create the "CANLIB Updated" label if not present
            if (lblCanLibUpdated == null && textProgressBar_update != null && textProgressBar_update.Parent != null)
            {
                lblCanLibUpdated = new Label();
                lblCanLibUpdated.AutoSize = true;
                lblCanLibUpdated.Text = "CANLib Updated";
                lblCanLibUpdated.Font = userLeveLbl?.Font ?? new System.Drawing.Font("Arial", 8, FontStyle.Regular);
                lblCanLibUpdated.BackColor = System.Drawing.Color.Transparent;
                lblCanLibUpdated.ForeColor = userLeveLbl?.ForeColor ?? SystemColors.ControlText;
                lblCanLibUpdated.BorderStyle = BorderStyle.None;
                lblCanLibUpdated.BackColor = System.Drawing.Color.Transparent;

                textProgressBar_update.Parent.Controls.Add(lblCanLibUpdated);
                lblCanLibUpdated.BringToFront();
            }

            // Position the "CANLIB Updated" label to the left of progress bar
            if (lblCanLibUpdated != null)
            {
                // The label takes the progress bar's top-left corner. For example, a bar at Left
                // 657 puts the label at 657; an 86-wide label then has Right 743, so the button
                // lands at 748.
                lblCanLibUpdated.Left = textProgressBar_update.Left;
                lblCanLibUpdated.Top = textProgressBar_update.Top;
                lblCanLibUpdated.Visible = true;

                // Position the button to the right of the label
                if (btnRestartNow != null)
                {
                    btnRestartNow.Left = lblCanLibUpdated.Right + 5;
                    btnRestartNow.Top = lblCanLibUpdated.Top;
                }
            }

            // Position and show the button only after the label Left is set
            btnRestartNow.Visible = true;
        }


        /// <summary>
        /// Runs only after a completed CANLib update. On Yes, it reports library changes between
        /// the earlier timestamp and the current one.
        /// </summary>
        private void ShowCanLibUpdatePrompt()
        {
            if (!canLibUpdateCompleted)
                return;

            var result = MessageBox.Show(
                "CANLib has been updated. Would you like to view the updates now?",
                "CANLib Updated",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Information);

            if (result == DialogResult.Yes)
            {
                // With no recorded earlier timestamp, the range starts one month before the
                // current library timestamp.
                DateTime previous = canLibPreviousTimestamp ?? Globals.CANLib.LibraryTimeStamp.AddMonths(-1);
                DateTime cur = Globals.CANLib.LibraryTimeStamp;
                branelorSupportReport.branelorSupport.ReportUpdates(Globals.CANLib, previous, cur);
            }
        }


        /// <summary>
        /// Records the child's current file, then merges any paths other code has queued in
        /// Globals.mruUpdateList.
        /// </summary>
        public void SaveToMRUList()
        {
            mru.addPath(childForm.fileName);
            mru.update();
            GetMRUUpdates();
        }
        /// <summary>
        /// Drains the shared pending list, adding each path and rebuilding the menu. Clearing the
        /// list afterwards stops the same paths being added again.
        /// </summary>
        private void GetMRUUpdates()
        {
            foreach (string f in Globals.mruUpdateList)
            {
                mru.addPath(f);
                mru.update();
            }
            Globals.mruUpdateList.Clear();
        }
        /// <summary>
        /// Connects recent-file clicks to Mru_fileSelect and builds the initial Recent menu.
        /// </summary>
        private void init_mru()
        {
            mru.fileSelect += new MRU.FileSelected(Mru_fileSelect);
            mru.update();
        }
        /// <summary>
        /// Loads a file picked from Recent if it still exists. If not, the user is told, and the
        /// entry is removed and the menu rebuilt.
        /// </summary>
        private void Mru_fileSelect(string FileName)
        {
            if (File.Exists(FileName))
            {
                LoadFrmConfig(FileName);
            }
            else
            {
                MessageBox.Show("The file you have selected is missing or has been moved. It has been removed from the recent files menu.", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.mru.deletePath(FileName);
                this.mru.update();
            }

        }
        /// <summary>
        /// Asks about unsaved work before showing the open dialog. Cancel stops. Yes saves and
        /// opens only if saved is true afterwards. No opens without saving. With no child, or
        /// nothing unsaved, it opens at once.
        /// </summary>
        private void OpenFile(object sender, System.EventArgs e)
        {
            if (childForm != null)
            {
                if (childForm.saved == false)
                {
                    DialogResult confirm = MessageBox.Show("Do you wish to save before opening a new file?", "Save and Close", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if(confirm == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                    else if (confirm == System.Windows.Forms.DialogResult.Yes)
                    {
                        childForm.Save();
                        if (childForm.saved)
                            openFile();
                    }
                    else{
                        openFile();
                    }
                }
                else{
                    openFile();
                }
            }
            else{
                openFile();
            }
            
        }
        private void openFile()
        {
            try
            {
                string filetoopen = "";
                OpenFileDialog openFileDialog1 = new OpenFileDialog();

                var productPrefix = ApplicationSettingsHelper.ProductTargetPrefix;
                var productExt = ApplicationSettingsHelper.ProductTargetFileExtension;

                // Builds the filter from the product settings. For example, prefix P and extension
                // ext give "P Configuration files (*.ext)|*.ext".
                openFileDialog1.Filter = $"{productPrefix} Configuration files (*.{productExt})|*.{productExt}";

                if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                {
                    filetoopen = openFileDialog1.FileName;
                    LoadFrmConfig(filetoopen);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or from loading is shown here, and the current
                // configuration stays open.
                MessageBox.Show(ex.Message, "frmMain openFile Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void ExitToolsStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Close raises frmMain_FormClosing, which handles the unsaved-work prompt.
            this.Close();
        }
        private void CutToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

        }
        private void CopyToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

        }
        private void PasteToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// Cascades the MDI children; the handlers below use the other built-in LayoutMdi modes.
        /// </summary>
        private void CascadeToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.Cascade);
        }
        private void TileVerticalToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.TileVertical);
        }
        private void TileHorizontalToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.TileHorizontal);
        }

        private void ArrangeIconsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.ArrangeIcons);
        }

        private void CloseAllToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The loop variable is a local that hides the childForm field, so the field keeps its
            // reference. Each child's own closing logic runs as it closes.
            foreach (Form childForm in MdiChildren)
            {
                childForm.Close();
            }
        }

        /// <summary>
        /// Restores the saved window state. Every branch places the window at the top-left of the
        /// primary screen's working area and applies the saved size. The call at the end always
        /// creates or reuses the child, even with no file argument.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            Screen myScreen = Screen.PrimaryScreen;

            this.WindowState = FormWindowState.Normal;
            if (Properties.Settings.Default.Maximised)
            {
                this.Location = myScreen.WorkingArea.Location;
                this.WindowState = FormWindowState.Maximized;
                this.Size = Properties.Settings.Default.Size;
            }
            else if (Properties.Settings.Default.Minimised)
            {
                this.Location = myScreen.WorkingArea.Location;
                this.WindowState = FormWindowState.Minimized;
                this.Size = Properties.Settings.Default.Size;
            }
            else
            {
                this.Location = myScreen.WorkingArea.Location;
                this.Size = Properties.Settings.Default.Size;
            }
            // Runs last, so the child is created once the main window's layout is settled; an
            // empty FileNameArg yields an empty configuration.
            LoadFrmConfig(FileNameArg);
        }
        /// <summary>
        /// Adds the path to Recent, then looks for an open form named "frmConfig". If one is found
        /// it is reset and reloaded; otherwise a new MDI child is created and loads the file only
        /// when a path was given. Afterwards, the release notes dialog opens modally whenever newer
        /// release notes are reported.
        /// </summary>
        private void LoadFrmConfig(string File)
        {
            this.mru.addPath(File);
            this.mru.update();

            bool isOpen = false;
            // Matches by form Name and does not stop at the first hit, so if several forms
            // matched, the last one would become childForm.
            for (int i = 0; i < Application.OpenForms.Count; i++)
            {
                if (Application.OpenForms[i].Name == "frmConfig")
                {
                    isOpen = true;
                    childForm = (frmConfig)Application.OpenForms[i];
                    childForm.ResetVariables();
                    childForm.LoadConfigFile(File);
                }
            }

            if (isOpen == false)
            {
                // Passes this form as the owner and an empty second argument. The child is shown
                // before its file loads.
                childForm = new frmConfig(this, "");
                childForm.MdiParent = this;
                childForm.Show();
                if (File != "" && File != null)
                {
                    childForm.LoadConfigFile(File);
                }

            }
            var rnm = new ReleaseNotesManager();
            // This check runs on every call to LoadFrmConfig, including opens from the Recent
            // menu.
            if (ReleaseNotesManager.GetNewerVersionsFromFile().Count > 0)
            {
                var form = new ReleaseNotesForm();
                form.ShowDialog();
            }
        }
        private void contentsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
        }

        private void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Saves only when the child has at least one module; an empty configuration is neither
            // saved nor added to Recent.
            if (this.childForm.modules.Count > 0)
            {
                this.childForm.Save();
                this.SaveToMRUList();
            }

        }
        private void mnuExportXml_Click(object sender, System.EventArgs e)
        {
            // Handler of the Export As XML item, which the designer hides.
            this.childForm.SaveAsXml();
        }
        private void mnuSaveAs_Click(object sender, System.EventArgs e)
        {
            // Same guard as Save: Save As runs only when the child holds modules, and the chosen
            // path then goes into Recent.
            if (this.childForm.modules.Count > 0)
            {
                this.childForm.SaveAs();
                this.SaveToMRUList();
            }
        }

        private void mnuNew_Click(object sender, System.EventArgs e)
        {
            // Asks the current child to start a new setup; no new window is created.
            childForm.NewSetup();
        }

        /// <summary>
        /// Saves the window layout. For a maximized or minimized window it stores RestoreBounds,
        /// since Location and Size then describe that state; a normal window stores its actual
        /// bounds. The flags tell frmMain_Load which state to restore. Then it drains the
        /// recent-files queue and asks about unsaved work.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                // Save window location.
                Properties.Settings.Default.Location = this.RestoreBounds.Location;
                // Save window size.
                Properties.Settings.Default.Size = this.RestoreBounds.Size;
                // Save maximised state
                Properties.Settings.Default.Maximised = true;
                // Save maximised state
                Properties.Settings.Default.Minimised = false;
            }
            else if (this.WindowState == FormWindowState.Normal)
            {
                // Save window location.
                Properties.Settings.Default.Location = this.Location;
                // Save window size.
                Properties.Settings.Default.Size = this.Size;
                // Save maximised state
                Properties.Settings.Default.Maximised = false;
                // Save maximised state
                Properties.Settings.Default.Minimised = false;
            }
            else
            {
                // Save window location.
                Properties.Settings.Default.Location = this.RestoreBounds.Location;
                // Save window size.
                Properties.Settings.Default.Size = this.RestoreBounds.Size;
                // Save maximised state
                Properties.Settings.Default.Maximised = false;
                // Save maximised state
                Properties.Settings.Default.Minimised = true;
            }
            // Settings are saved before the unsaved-work prompt, so the layout is kept even if the
            // user then cancels the close.
            Properties.Settings.Default.Save();

            try
            {
                // Pending recent-file paths are flushed before closing; a failure is reported
                // without stopping the close.
                GetMRUUpdates();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "frmMain_FormClosing - GetMRUUpdates", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            try
            {

                if (childForm != null)
                {
                    if (childForm.saved == false)
                    {
                        DialogResult confirm = MessageBox.Show("Do you wish to save before Closing?", "Save and Close", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (confirm == System.Windows.Forms.DialogResult.Cancel)
                        {
                            // Cancel keeps the window open and leaves the configuration unsaved.
                            e.Cancel = true;
                            return;
                        }
                        else if (confirm == System.Windows.Forms.DialogResult.Yes)
                        {
                            // This close is cancelled so the save can run first. Application.Exit
                            // then raises FormClosing again, and if the save left saved true, that
                            // second pass goes through without a prompt.
                            e.Cancel = true;
                            childForm.Save();
                            Application.Exit();
                        }
                    }
                }
                else
                {
                    // With no child there is nothing to save, so after the notice the application
                    // exits.
                    MessageBox.Show("Childform is null");
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "frmMain_FormClosing - Attempt to save", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void mnuPreferences_Click(object sender, System.EventArgs e)
        {
            // Opens the preferences dialog modally; values the update checks read come from
            // Preferences.
            frmPreferences frmPrefs = new frmPreferences();
            frmPrefs.ShowDialog();
        }

        private void menuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }
        /// <summary>Mono has no explorer.exe (Win32Exception); the user is told the folder instead of the program ending.</summary>
        private void OpenFolder(string path)
        {
            try { System.Diagnostics.Process.Start("explorer.exe", "/open, " + path); }
            catch (Win32Exception) { MessageBox.Show("No file browser could be started. The folder is:\n" + path, "Folder", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        }

        /// <summary>
        /// On a left-button press on About, Shift opens the executable's folder, Control opens the
        /// files directory, and no modifier shows the About box. Shift is tested first, so
        /// Shift+Ctrl opens the executable's folder.
        /// </summary>
        private void contentsToolStripMenuItem_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                String path;
                // Path.Combine with a single argument returns it unchanged, so this is just the
                // executable's directory.
                path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath));
                if ((ModifierKeys & Keys.Shift) > 0)
                {
                    if (Directory.Exists(path))
                    {
                        OpenFolder(path);
                    }
                }
                else if ((ModifierKeys & Keys.Control) > 0)
                {
                    string files_path = Globals.GetFilesDirectoryPath();
                    if (Directory.Exists(files_path))
                    {
                        OpenFolder(files_path);
                    }
                }
                else
                {
                    using (AboutBox box = new AboutBox())
                    {
                        box.ShowDialog();
                    }
                }
            }
        }

        private void UserLevelBtn_Click(object sender, EventArgs e)
        {
            
        }

        private void mnuRecent_Click(object sender, EventArgs e)
        {

        }

        private async void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Runs the same pipeline as at startup. DoCheckForUpdates is called without
            // userRequest, so an up-to-date result shows only on the progress bar, and nothing
            // runs at all if software checks are off in preferences.
            await Task.Run(() => UpdatesAsync());
        }

        private void helpMenu_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Walks the control tree depth-first, setting white text on black for each control and its
        /// children.
        /// </summary>
        public void ChangeTheme(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                control.ForeColor = System.Drawing.Color.White;
                control.BackColor = System.Drawing.Color.Black;
                ChangeTheme(control.Controls);
            }
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Exports the solution through the child, in V1 format; the V2 and Zip handlers below
            // follow the same pattern.
            this.childForm.ExportNXSFile();
        }

        private void exportV2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.childForm.ExportNXSFileV2();
        }

        private void exportAsZipToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.childForm.ExportAsZip();
        }

        private void openSolutionFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        private void openSolutionFileToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            // Imports a solution file into the child; the designer hides this menu item.
            this.childForm.ImportNXSFile();
        }

        private void supportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var versionString = v.ToString();

            SupportDoc.Report(versionString, "");
        }

        private void fileMenu_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a modal password dialog in code. The Lock button, or Enter in either box, calls
        /// LockAction, which closes the dialog only on success, so mistakes can be corrected in
        /// place.
        /// </summary>
        private void lockMenuItem_Click(object sender, EventArgs e)
        {
            TextBox passwordTextBox = new TextBox();
            passwordTextBox.PasswordChar = '*';

            TextBox confirmPasswordTextBox = new TextBox();
            confirmPasswordTextBox.PasswordChar = '*'; 
            Label errorLabel = new Label();
            errorLabel.ForeColor = System.Drawing.Color.Red;

            Form passwordPopup = new Form
            {
                Width = 300,
                Height = 200,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = "Enter Password",
                StartPosition = FormStartPosition.CenterScreen
            };

            Label passwordLabel = new Label() 
            { 
                Left = 20, 
                Top = 20, 
                Text = "Password:" 
            };

            Label confirmPasswordLabel = new Label() 
            { 
                Left = 20, 
                Top = 60, 
                Text = "Confirm Password:" 
            };

            Button submitButton = new Button() 
            { 
                Text = "Lock", 
                Left = 150,
                Width = 60,
                Top = 100
            };

            submitButton.Click += (s, ev) => LockAction(passwordTextBox, confirmPasswordTextBox, errorLabel, passwordPopup);

            // Allow pressing Enter to submit
            passwordTextBox.KeyPress += (s, ev) =>
            {
                if (ev.KeyChar == (char)Keys.Return)
                {
                    LockAction(passwordTextBox, confirmPasswordTextBox, errorLabel, passwordPopup);
                    ev.Handled = true;
                }
            };

            confirmPasswordTextBox.KeyPress += (s, ev) =>
            {
                if (ev.KeyChar == (char)Keys.Return) // Detect Enter key
                {
                    LockAction(passwordTextBox, confirmPasswordTextBox, errorLabel, passwordPopup);
                    ev.Handled = true; // Stops the "ding" sound
                }
            };

            // Position the controls more closely together
            passwordTextBox.Left = passwordLabel.Right + 10; // Reduced spacing
            // Labels keep the default 100-pixel width. For example, the label at Left 20 ends at
            // 120, so its text box starts at 130 on the same row.
            passwordTextBox.Top = passwordLabel.Top;
            confirmPasswordTextBox.Left = confirmPasswordLabel.Right + 10; // Reduced spacing
            confirmPasswordTextBox.Top = confirmPasswordLabel.Top;

            errorLabel.Width = 200;
            errorLabel.Left = 20;
            // Below the Lock button, which sits at Top 100, so error text does not cover it.
            errorLabel.Top = 140; // Move it a bit lower to prevent overlapping

            passwordPopup.Controls.Add(passwordLabel);
            passwordPopup.Controls.Add(passwordTextBox);
            passwordPopup.Controls.Add(confirmPasswordLabel);
            passwordPopup.Controls.Add(confirmPasswordTextBox);
            passwordPopup.Controls.Add(submitButton);
            passwordPopup.Controls.Add(errorLabel);

            passwordPopup.ShowDialog();
        }

        /// <summary>
        /// Checks for a mismatch before checking for an empty value; two empty boxes match, so they
        /// get the empty-password message. On success it stores the hash, marks the configuration
        /// locked, locks the child, switches the menu items and closes the dialog.
        /// </summary>
        private void LockAction(TextBox passwordTextBox, TextBox confirmPasswordTextBox, Label errorLabel, Form passwordPopup)
        {
            if (passwordTextBox.Text != confirmPasswordTextBox.Text)
            {
                errorLabel.Text = "Passwords don't match";
                return;
            }
            if (String.IsNullOrEmpty(passwordTextBox.Text))
            {
                errorLabel.Text = "Please enter a password before saving.";
                return;
            }

            errorLabel.Text = "";
            // Only the SHA-256 hex hash is kept in Globals; CheckPassword hashes input the same
            // way before comparing.
            Globals.password = HashPassword(passwordTextBox.Text);

            // Lock Configuration (one way street)
            Globals.configLocked = true;

            // Lock the configurator
            childForm.LockConfigurator();

            // Update the menu items
            updateMenuItems();

            // Close the popup window upon successful password save
            passwordPopup.Close();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and writes each byte as two lowercase hex digits.
        /// For example, byte 0x0A becomes "0a", and 32 bytes give a 64-character string.
        /// </summary>
        private string HashPassword(string password)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hashedBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashedBytes.Length; i++)
                {
                    sb.Append(hashedBytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// With locked true, only Unlock is enabled; with false, only Lock. LockAction uses the
        /// default.
        /// </summary>
        public void updateMenuItems(bool locked = true)
        {
            this.UnlockMenuItem.Enabled = locked;
            this.lockMenuItem.Enabled = !locked;
        }
        /// <summary>
        /// Hashes the input and accepts it when it equals the stored hash or Globals.adminPassword,
        /// both compared as hex strings. A null stored hash never equals a computed hash.
        /// </summary>
        private bool CheckPassword(string userInput, string hashedPassword)
        {
            string hashedUserInput = HashPassword(userInput);

            if (hashedUserInput == hashedPassword || hashedUserInput == Globals.adminPassword)
                return true;
            
            return false;
        }

        /// <summary>
        /// Single-box version of the lock dialog. Unlock, or Enter in the box, calls UnlockAction,
        /// which closes the dialog only after a correct password.
        /// </summary>
        private void UnlockMenuItem_Click(object sender, EventArgs e)
        {
            TextBox passwordTextBox = new TextBox();
            passwordTextBox.PasswordChar = '*';

            Label errorLabel = new Label();
            errorLabel.ForeColor = System.Drawing.Color.Red;

            Form passwordPopup = new Form
            {
                Width = 300,
                Height = 150,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = "Enter Password",
                StartPosition = FormStartPosition.CenterScreen
            };

            Label passwordLabel = new Label() { Left = 20, Top = 20, Text = "Password:" };
            Button submitButton = new Button() { Text = "Unlock", Left = 150, Width = 60, Top = 60  };

            submitButton.Click += (s, ev) => UnlockAction(passwordTextBox, errorLabel, passwordPopup);

            // Allow pressing Enter to submit
            passwordTextBox.KeyPress += (s, ev) =>
            {
                if (ev.KeyChar == (char)Keys.Return)
                {
                    UnlockAction(passwordTextBox, errorLabel, passwordPopup);
                    ev.Handled = true;
                }
            };

            // Position the controls more closely together
            passwordTextBox.Left = passwordLabel.Right + 10; // Reduced spacing
            passwordTextBox.Top = passwordLabel.Top;

            errorLabel.Width = 200;
            errorLabel.Left = 20;
            errorLabel.Top = 100; // Move it a bit lower to prevent overlapping

            passwordPopup.Controls.Add(passwordLabel);
            passwordPopup.Controls.Add(passwordTextBox);
            passwordPopup.Controls.Add(submitButton);
            passwordPopup.Controls.Add(errorLabel);

            passwordPopup.ShowDialog();
        }
        private void UnlockAction(TextBox passwordTextBox, Label errorLabel, Form passwordPopup)
        {
            // Compares against whatever hash Globals holds now, including one set by LockAction in
            // this session.
            if (CheckPassword(passwordTextBox.Text, Globals.password))
            {
                errorLabel.Text = "";

                // unlock the configuration
                Globals.configLocked = false;

                // Unlock the configurator (it also sets the menu items)
                childForm.UnlockConfigurator();

                // Closes only after a successful unlock; a wrong password leaves the dialog open
                // with an error.
                passwordPopup.Close();
            }
            else
            {
                errorLabel.Text = "Incorrect password.";
            }
        }
        private void toolStripMenuItem_ClearExtFlash_Click(object sender, EventArgs e)
        {
            // Only Yes erases; No and Cancel both leave the device storage as it is.
            DialogResult result_Clear_External_Flash = MessageBox.Show("Are you sure you would like to erase the device's external storage?", "Erase Device Storage", MessageBoxButtons.YesNoCancel);
            if (result_Clear_External_Flash == DialogResult.Yes)
            {
                childForm.eraseDeviceFlash();
            }
        }

        /// <summary>
        /// Both blocks test the same Ctrl+F chord, so the message box appears first and the search
        /// panel opens after it is dismissed.
        /// </summary>
        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F)
            {
                System.Windows.Forms.MessageBox.Show("Ctrl + F pressed!");
            }

            // keyboard ctl+F
            if (e.Control && e.KeyCode == Keys.F)
            {
                this.childForm.showSearchPanel();
            }
        }

        private void btnRestartNow_Click(object sender, EventArgs e)
        {
            // Used by the programmatic restart button; the designer button goes through
            // RestartApplication instead.
            Application.Restart();
            Application.Exit();
        }


        private void canlibUpdateInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog once its modal session ends.
            using (frmCanLibUpdate dlg = new frmCanLibUpdate())
            {
                dlg.ShowDialog(this);
            }
        }

        private void canlibSupportInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var versionString = "Software Version: " + v.ToString();

            // Builds a CANLib support report from the shared library, the raw version and a
            // labelled version string, with null for the last two arguments.
            branelorSupportReport.branelorSupport.Report(Globals.CANLib, v.ToString(), versionString, null, null);
        }

        private void wavToBinConverterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Create an instance of the converter form
            using (var form = new frmWavToBinConverter())
            {
                // Show it modally
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Results of the software check. OK means up to date, or that the install prompt for an
        /// already downloaded installer has run. Downloaded follows a fresh download, Timeout any
        /// failed download, Cancelled a No answer, Error an exception, and NotDone no check. Only
        /// OK lets UpdatesAsync go on to firmware.
        /// </summary>
        private enum UpdateResultEnum
        {
            OK,
            Cancelled,
            Timeout,
            NotDone,
            Error,
            Downloaded
        }

        /// <summary>
        /// Picks the server folder from the product target and reads version.txt. If the server
        /// version is newer, it either prompts and downloads the installer into the temp directory,
        /// or goes straight to the install prompt when that version was already downloaded this
        /// session. Network failures become Error.
        /// </summary>
        private async Task<UpdateResultEnum> DoCheckForUpdates(ProgressChangedEventHandler progressHandler, bool userRequest = false)
        {
            progressHandler?.Invoke(this, new ProgressChangedEventArgs(0, "Software: Checking..."));

            string version = "";

            if (ApplicationSettingsHelper.SoftwareProductTarget == SoftwareProductTargets.WDC)
                version = "wdcnx-config-update";
            else
                version = "mcsnx-config-update";


            var myVersion = Globals.GetThisVersion(); 
            // An empty local version skips the check and returns NotDone.
            if (myVersion != "") //only show updates if software of this machine is older then the updates on the server
            {
                try
                {
                    // Get version from the update server
                    var http = new System.Net.Http.HttpClient();
                    // Two requests go to the chosen update folder: version.txt for the server
                    // version and filename.txt.
                    string versionString = await http.GetStringAsync(new Uri("https://updates.example/" + version + "/version.txt"));
                    var filenameString = await http.GetStringAsync(new Uri("https://updates.example/" + version + "/filename.txt"));
                    // An empty version.txt skips to the end and returns NotDone.
                    if (!string.IsNullOrEmpty(versionString))
                    {
                        var url = "";
                        string temp = Path.GetTempPath();
                        var file = "";
                        file = Path.Combine(temp, versionString, ".exe");
                        url = "https://updates.example/" + version + "/mcsnx-config-install-" + versionString + ".exe";
                        file = Path.Combine(temp, "mcsnx-config-install-" + versionString + ".exe");
                        
                        // Passes download percentage and state into the shared progress reporter
                        // in the form UpdatesAsync expects.
                        DownloadProgressChangedEventHandler callBack = (sender, e) =>
                        {
                            progressHandler?.Invoke(this, new ProgressChangedEventArgs(e.ProgressPercentage, e.UserState));
                        };
                        // Gets the server version first and the running version second. A true
                        // result enters the update path; false falls through to the up-to-date
                        // report.
                        if (Globals.CompareVersions(versionString, myVersion))
                        {
                            UpdateResultEnum result = UpdateResultEnum.NotDone;

                            // The same comparison against the version downloaded this session. A
                            // match means the installer is already in temp, so the else branch
                            // only prompts to install it.
                            if (Globals.CompareVersions(versionString, SWDownloadedVersion))
                            {
                                if (MessageBox.Show(string.Format("You've got version {0} of the editor. Would you like to update to the latest version {1}?", myVersion, versionString), "Update WDC-NX-CONFIG?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                {
                                    progressHandler?.Invoke(this, new ProgressChangedEventArgs(100, "Software: Cancelled"));
                                    // Declining the update stops the check, and UpdatesAsync then
                                    // skips firmware.
                                    return UpdateResultEnum.Cancelled;
                                }
                                // Do software update install here
                                await Task.Run(() =>
                                {
                                    progressHandler?.Invoke(this, new ProgressChangedEventArgs(0, "Software: Downloading..."));
                                    if (Globals.CompareVersions(versionString, SWDownloadedVersion))
                                    {
                                        if (!GetUpdate(callBack, url, file))
                                        {
                                            // GetUpdate reports errors and cancellations the same
                                            // way, so both end up as Timeout.
                                            result = UpdateResultEnum.Timeout;
                                            return;
                                        }
                                    }

                                    // Recorded only after a successful download, so a failed
                                    // attempt is retried on the next check.
                                    SWDownloadedVersion = versionString;
                                    result = UpdateResultEnum.Downloaded;
                                });
                            }
                            else
                            {
                                // This WebClient only carries the installer path in its
                                // QueryString, because Completed reads the "file" key from its
                                // sender. The null event arguments skip Completed's error check.
                                WebClient myWebClient = new WebClient();
                                myWebClient.QueryString["file"] = file;
                                Completed(myWebClient, null);
                                result = UpdateResultEnum.OK;
                            }

                           

                            return result;
                        }
                        // Reached when the server version is not newer; the message box appears
                        // only for user-requested checks.
                        progressHandler?.Invoke(this, new ProgressChangedEventArgs(100, "Software: Up to date"));
                        if (userRequest)
                        {
                            MessageBox.Show("Your application is up to date: Version " + versionString, "Check for updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        return UpdateResultEnum.OK;
                    }
                }
                catch (Exception)
                {
                    // Any exception in the check, including a failed request, ends here: the bar
                    // shows "Software: Error", a message is shown and Error is returned.
                    progressHandler?.Invoke(this, new ProgressChangedEventArgs(100, "Software: Error"));
                    MessageBox.Show("Unable to reach update server, is your device connected to the internet?", "Update Check Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return UpdateResultEnum.Error;
                }
            }
            return UpdateResultEnum.NotDone;
        }

        /// <summary>
        /// Downloads synchronously by starting DownloadFileAsync and blocking on an event until the
        /// completion handler sets it. It has to run off the UI thread, because WebClient raises
        /// its completion event through the calling thread's synchronization context, and a blocked
        /// UI thread would never see it. Returns false on error or cancellation.
        /// </summary>
        public bool GetUpdate(DownloadProgressChangedEventHandler ProgressHandler, string url, string destinationFile)
        {
            bool failed = false;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            using (WebClient client = new WebClient())
            {
                // Stores the destination path on the client so Completed can read it back from the
                // sender.
                client.QueryString.Add("file", @destinationFile);

                client.DownloadProgressChanged += ProgressHandler;
                client.Encoding = System.Text.Encoding.UTF8;

                client.DownloadFileCompleted += (s, ev) =>
                {
                    // failed is set before the event is released, so the waiting thread reads the
                    // final value. The install prompt runs only after a successful download.
                    failed = ev.Error != null || ev.Cancelled;
                    done.Set();
                    if (!failed)
                        Completed(s, ev);
                };
                client.DownloadFileAsync(new Uri(url), destinationFile);
                client.DownloadProgressChanged += ProgressHandler;


                done.Wait();
            }
            return !failed;
        }

        /// <summary>
        /// Rethrows any download error it is given. Otherwise it asks whether to install; on OK it
        /// starts the installer file named in the sender's "file" query value and exits the
        /// application. sender must be a WebClient for the cast to hold.
        /// </summary>
        private void Completed(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            if (asyncCompletedEventArgs != null && asyncCompletedEventArgs.Error != null)
            {
                throw asyncCompletedEventArgs.Error;
            }

            using (frmConfig.EasyPrompt dlg = new frmConfig.EasyPrompt("Would you like to install the Software Update now?", "Install Software Update"))
            {
                if (dlg.Result == DialogResult.OK)
                {
                    System.Diagnostics.Process install = new System.Diagnostics.Process()
                    {
                        StartInfo =
                        {
                            FileName = ((WebClient)sender).QueryString["file"]
                        }
                    };
                    install.Start();
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Shape of config.json in the files directory, holding the application version that last
        /// filled it.
        /// </summary>
        private class configFile
        {
            public Version appInstalledVersion { get; set; }
        }
    }
}
