/*
 * Hosts the configuration editor: a device tree built by drag and drop, a handset picture that can
 * be zoomed and clicked, a search bar, and a diagnostics context menu. The constructor must run
 * first: it builds the controls, grants folder access, loads icons, subscribes to CAN library
 * updates and then deletes splash images whose numeric id is below 9000. The Load handler then
 * sets up JSON settings, tree drag handlers, mouse handlers on the handset picture, the zoom
 * buttons, the search buttons, serial port and device setup, and key and undo/redo handling. Mouse
 * clicks on the picture are matched against controlRectangles, where the last matching entry
 * counts as the topmost. Drag, resize, zoom and pan flags are form-level fields shared by the
 * mouse handlers, so a click after a drag or resize can be ignored.
 */
using System;
using System.IO;
using SerialPortTools;
using System.Windows.Forms;
using System.Collections.Generic;
using ListViewEx;
using DeviceComms.Structures;
using System.Drawing;
using Newtonsoft.Json;

namespace OBNOVO
{
    /// <summary>
    /// Main configuration form.
    /// It handles serial port communication, device configuration, and UI interactions.
    /// </summary>
    public partial class frmConfig : Form
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Splitter size and collapse flag for the layout; they are private to this form and only
        /// start at zero and false here.
        /// </summary>
        private int CurrentSplitSize = 0;
        private bool IsCollapsed = false;
        private bool PostloadTriggerFieldVisible = false;
        private bool isCopyTest = false;
        private TreeNode storedNode = null;
        private bool FileOpened = false;
        //Used for storing X and Y locations for context menu.
        int CurrentMouseX = 0;
        int CurrentMouseY = 0;
        string originalCurrent;
        string RemovedTreeNode;
        /// <summary>
        /// Public and starting true, so a newly built form reports nothing unsaved until something
        /// clears it.
        /// </summary>
        public bool saved = true;
        private bool redistExists;
        private int previousWarningCount;
        /// <summary>
        /// The constructor subscribes Modules_CollectionChanged to this collection, so changes to
        /// it made after construction raise that handler.
        /// </summary>
        public ModuleCollection modules = new ModuleCollection();
        private ReadInSettingsFromDevice ReadSettingsHelper = new ReadInSettingsFromDevice();
        private ContextMenuStrip mnuAllocate2 = new ContextMenuStrip();
        private ToolStripMenuItem mnuAddToConfig2 = new ToolStripMenuItem();
        private MenuItem mnuAddArea = new MenuItem("Add Area");
        private ToolStripMenuItem mnuConfigNodeRemove2 = new ToolStripMenuItem();
        private MenuItem mnuConfigNodeRemove = new MenuItem("Remove");
        private ToolStripMenuItem mnuInvert2 = new ToolStripMenuItem();
        private MenuItem mnuInvert = new MenuItem("Invert Signal");
        private MenuItem mnuNodeInfo = new MenuItem("Information");
        public string fileName = "";
        /// <summary>
        /// Filled in by the Load handler before any use there: nulls are written, absent members
        /// get their default values, and unknown JSON members are ignored instead of failing.
        /// </summary>
        JsonSerializerSettings settings = new JsonSerializerSettings();
        private TextBox DescTxtBox = new TextBox();
        /// <summary>
        /// isDraggingPtsButton marks a drag in progress, while ptsButtonDragOccurred is the flag
        /// GraphicBox_MouseClick checks so the click that ends a drag is not treated as a
        /// selection.
        /// </summary>
        private bool isDraggingPtsButton = false;
        private bool ptsButtonDragOccurred = false;
        private Module draggedPtsButton = null;
        private Point dragStartPoint;
        private Point dragStartButtonLocation;
        private int currentScreenOrientation;
        private int currentScreenContentW;
        private int currentScreenContentH;
        private float currentZoomFactor = 1.0f;
        private float currentScreenScaleX = 1.0f;
        private float currentScreenScaleY = 1.0f;
        private Point currentScreenOffset = Point.Empty;
        private Rectangle currentScreenDrawRect = Rectangle.Empty;
        private Rectangle currentCasingRect = Rectangle.Empty;
        private Module currentCasingModule = null;
        private const int SnapThreshold = 5;
        /// <summary>
        /// Same pairing as the drag flags: isResizingPtsButton marks a resize in progress, and
        /// ptsButtonResizeOccurred makes GraphicBox_MouseClick ignore the click that ends it.
        /// </summary>
        private bool isResizingPtsButton = false;
        private bool ptsButtonResizeOccurred = false;
        private Module resizingPtsButton = null;
        private Point resizeStartPoint;
        private Size resizeStartSize;
        private Point resizeStartButtonLocation;
        private ResizeHandle activeResizeHandle = ResizeHandle.None;
        private const int ResizeHandleSize = 8;
        private Module selectedPtsButton = null;
        private Module copiedPtsButton = null;
        private ContextMenuStrip ptsButtonContextMenu = null;
        private ContextMenuStrip ptsButtonEditContextMenu = null;
        private ToolStripMenuItem ptsCreateDiagItem = null;
        private System.Drawing.Point ptsButtonContextMenuLocation;
        // ---- Live drag throttle ----
        private const int DragUpdateIntervalMs = 16; // ~60 fps
        /// <summary>
        /// Starts at DateTime.MinValue, the earliest DateTime, so it lies before any real time.
        /// </summary>
        private DateTime lastDragUpdateTime = DateTime.MinValue;
        // ---- ChangePtsButtonDimensions ----
        private string ptsDragOrigX;
        private string ptsDragOrigY;
        private string ptsDragOrigW;
        private string ptsDragOrigH;
        // ---- Inline text editor ----
        private TextBox ptsButtonTextEditor = null;        // the inline TextBox being edited
        private Module editingTextPtsButton = null;        // the PTS button whose text is in edit mode
        // ---- Hand-set icon swap (drag-over-drag) ----
        private bool isSwappingHandsetButtons = false;
        private Module swapSourceButton = null;
        private ContextMenuStrip handsetButtonContextMenu = null;
        private string curSolutionDesc { get; set; }

        private int ParentVal;

        private int oldParentVal;

        /// <summary>
        /// Expression-bodied, so every read returns the current value of gallatroDevice rather than
        /// a copy taken at construction.
        /// </summary>
        private global::DeviceComms.GALLATRODevice mheDevice => gallatroDevice;

        private List<IDownloadableFile> NXSIDownloadable { get; set; }
        private FirmwareFile NXSFirmwareFile { get; set; }
        private GALLATROFile[] NXSFiles { get; set; }
        private GALLATRO.UserControls.COMDevice connected;
        public uint ConfigCRC;
        private bool IsDownloading;

        private ListViewItem SelectedConnection = null;
        private TreeNode toReturn = null;
        public editorScreen Screen;
        public Module LastUsedScreen;
        public frmMain frmMain
        {
            get;
            set;
        }

        /// <summary>
        /// Zoom factor of the handset view. The zoom buttons keep it between MinViewZoom and
        /// MaxViewZoom in steps of ZoomStep, and reset sets it back to 1.0.
        /// </summary>
        private float handsetViewZoom = 1.0f;
        private const float MinViewZoom = 0.25f;
        private const float MaxViewZoom = 4.0f;
        private const float ZoomStep = 0.15f;
        /// <summary>
        /// Pan offset of the handset view. The reset button clears it to PointF.Empty together with
        /// the zoom.
        /// </summary>
        private PointF handsetViewPanOffset = PointF.Empty;
        private bool isPanningView = false;
        private Point panViewStartPoint;
        private PointF panViewStartOffset;
        private Button btnZoomIn;
        private Button btnZoomOut;
        private Button btnZoomReset;

        public NoteDictionary noteDictionary
        {
            get;
            set;
        }

        public Module CurrentSelectedModuleForEditing
        {
            get;
            set;
        }

        public TreeNode CurrentSelectedModuleNodeParent
        {
            get;
            set;
        }

        public string CurrentSelectedModuleTagType
        {
            get;
            set;
        }

        public string CurrentSelectedModuleJson
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by diagnosticsAdd from the diagnostics menu, which passes the slot index 0 to 3;
        /// the menu's Clear item empties it.
        /// </summary>
        Dictionary<int, Module> diagnosticLists = new Dictionary<int, Module>();
        List<JSONModule> copyMods = new List<JSONModule>();

        private ContextMenuStrip diagMenu;
        private Module lastCtrl;
        ToolStripMenuItem createDiagItem;

        /// <summary>
        /// Builds the diagnostics menu. Text and the three lamp items call diagnosticsAdd with slot
        /// 0, 1, 2 or 3 and the module stored in lastCtrl, then pass themselves to DisableItem.
        /// Create Diagnostics Button starts disabled.
        /// </summary>
        private void InitDiagMenu()
        {
            diagMenu = new ContextMenuStrip();
            ToolStripMenuItem textItem = new ToolStripMenuItem("Text");
            textItem.Click += (s, e) =>
            {
                diagnosticsAdd(0, lastCtrl);
                DisableItem(s);
            };

            ToolStripMenuItem lamp1 = new ToolStripMenuItem("Lamp 1");
            lamp1.Click += (s, e) =>
            {
                diagnosticsAdd(1, lastCtrl);
                DisableItem(s);
            };

            ToolStripMenuItem lamp2 = new ToolStripMenuItem("Lamp 2");
            lamp2.Click += (s, e) =>
            {
                diagnosticsAdd(2, lastCtrl);
                DisableItem(s);
            };

            ToolStripMenuItem lamp3 = new ToolStripMenuItem("Lamp 3");
            lamp3.Click += (s, e) =>
            {
                diagnosticsAdd(3, lastCtrl);
                DisableItem(s);
            };

            createDiagItem = new ToolStripMenuItem("Create Diagnostics Button");
            createDiagItem.Enabled = false;
            createDiagItem.Click += (s, e) =>
            {
                // After a button is created, the item is disabled again after EnableAllItems, so
                // however that call treats it, it ends disabled until something enables it again.
                CreateDiagClick(lastCtrl);
                EnableAllItems();
                createDiagItem.Enabled = false;
            };

            ToolStripMenuItem clearItem = new ToolStripMenuItem("Clear");
            clearItem.Click += (s, e) =>
            {
                // Clear drops every collected slot, then re-enables the items and disables the
                // create item again in the same order as the create handler.
                diagnosticLists.Clear();
                EnableAllItems();
                createDiagItem.Enabled = false;
            };

            // The order of this array is the order the items appear in the menu.
            diagMenu.Items.AddRange(new ToolStripItem[] { textItem, lamp1, lamp2, lamp3, createDiagItem, clearItem });
        }

        List<relationships> relList = new List<relationships>();

        public List<ToolTip> GlobalToolTipList = new List<ToolTip>();

        CSVReportLine report = new CSVReportLine();

        private System.ComponentModel.IContainer components;
        private TabControl tabMain;
        private TabPage tabUpDown;
        private ImageList TreeviewIcons;
        private TabPage tabConfig;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private TabPage tabConsole;
        private Button cmdClearConsole;
        private Button cmdListAllocated;
        private ToolStrip toolStrip1;
        private ToolStripButton tsHide;
        private ImageList ToolBarIcons;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripLabel lblFeedback;
        private Label lblMessage;
        private Button cmdListModules;
        private TabPage tabSummary;
        private TextBox txtSummary;
        private ToolStripLabel lblVersion;
        private RichTextBox richTextBox_downloadInfo;
        private Button button_download;
        private Button button_configRead;
        private Label lblFileName;
        private Label label1;
        private CheckBox chkVerbose;
        private Button cmdGetIPS;
        private ColorDialog colorPicker;
        private Button cmdListU32;
        private Button button1;
        private ListView lvwConnections;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private SplitContainer splitContainer3;
        private Button cmdOLIMemory;
        private Button cmdPWMs;
        private ColumnHeader columnHeader8;
        private CheckBox cb_loadFirmware;
        public TreeViewFast tvDevice;
        private SplitContainer splitContainer4;
        private ProgressBar progressUpdate;
        private Label lblCanlib;
        private ContextMenuStrip contextMenuStrip_richTextBox;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private Button cmdJsons;
        private RichTextBox txtConsole1;
        private Label label_InsertLine;
        private settingsViewUserControl settingsViewUserControl;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private ModulesUserControl modulesUserControl11;
        private GALLATRO.UserControls.serialPortUserControl serialPortUserControl;
        private GALLATRO.Controls.TextProgressBar progressBar_overall;
        private WebBrowser SummaryTb;
        private Button btn_SumPrint;
        private Button btn_Preview;
        private TabPage tabWarnings;
        private PictureBox GraphicBox;
        private Button JsonPrintbtn;
        private CheckBox Exl_Audio_Check;
        private Panel pnlSearch;
        private Label LblSearch;
        private Button btnClearSearch;
        private TextBox searchBox;
        private Button btnCloseSearch;
        private Button btnDownSearch;
        private Button btnUpSearch;
        private Label searchCount;

        /// <summary>
        /// FileName defaults to an empty string, which leaves the file-name label blank.
        /// </summary>
        public frmConfig(frmMain frmMain, string FileName = "")
        {
            this.frmMain = frmMain;
            // InitializeComponent must run before ResetVariables and before lblFileName is set,
            // because it creates the controls those steps use.
            InitializeComponent();
            ResetVariables();
            // Subscribed after ResetVariables, so changes made to modules before this line do not
            // raise the handler.
            modules.CollectionChanged += Modules_CollectionChanged; //Fire off method when list changes
            //Grant access to the files directory and its subdirectories for all users
            string groupFolderPath = Path.Combine(Globals.GetApplicationDirectory(), Globals.GetFilesDirectoryPath());
            SetEveryoneAccess(groupFolderPath);
            var filesDirectory = new DirectoryInfo(groupFolderPath);
            // GetDirectories with no options lists only the direct children, so this loop visits
            // one level below the files folder and no deeper.
            foreach (DirectoryInfo dir in filesDirectory.GetDirectories())
            {
                SetEveryoneAccess(dir.FullName);
            }
            fileName = FileName;
            lblFileName.Text = fileName;
            LoadImageList();

            // The library display is refreshed once here, and CANLib_CANLibUpdated is subscribed
            // for later updates.
            RefreshCanlib();

            Globals.CANLib.CANLibUpdated += CANLib_CANLibUpdated;

            // Runs last, after the controls and image list are loaded, and can delete icon files
            // from disk.
            SystemCorrections();
        }

        /// <summary>
        /// Scans the PTSIcons folder for .jpg files and deletes those named "SPLSH" plus digits
        /// below 9000 followed by an underscore. The folder path is built from the current working
        /// directory, not from Globals.GetApplicationDirectory as in the constructor. File.Delete
        /// is not wrapped in a try, so an IO or access exception from it leaves this method and the
        /// constructor.
        /// </summary>
        private void SystemCorrections()
        {
            // Wrapping a single argument in Path.Combine returns it unchanged, so the path is the
            // current directory, the files directory, then "icons" and "PTSIcons".
            string partitionSourcePath = Path.Combine(Path.Combine(System.IO.Directory.GetCurrentDirectory()), Globals.GetFilesDirectoryPath(), "icons", "PTSIcons");
            string[] images = System.IO.Directory.GetFiles(partitionSourcePath, "*.jpg");
            for (int i = 0; i < images.Length; i++)
            {
                string fileName = Path.GetFileNameWithoutExtension(images[i]);

                char[] numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                // The file name must start with letters followed by digits; a name with no digit
                // is skipped.
                int digitIndex = fileName.IndexOfAny(numbers);
                int underscoreIndex = fileName.IndexOf('_');
                // Because IndexOf returns -1 when there is no underscore, -1 < digitIndex also
                // skips names without one. For "AB_12" the digit index is 3 and the underscore
                // index is 2, so the name is skipped.
                if (digitIndex < 0 || underscoreIndex < digitIndex) continue;
                // A name that starts with a digit gives an empty type, which never equals "SPLSH",
                // so such a file is never deleted.
                string type = fileName.Substring(0, digitIndex);
                // The id is the digits between the type prefix and the first underscore. For
                // "SPLSH1234_x" the type is "SPLSH" and the id is "1234". A name with no
                // underscore after the digits is skipped.
                string id = fileName.Substring(type.Length, underscoreIndex - (type.Length));


                // An empty or non-numeric id is left alone, so one oddly named jpg does not
                // stop later files from being checked.
                uint idValue;
                // The match is case-sensitive and needs the type to be exactly "SPLSH".
                // "SPLSH0042_a" parses to 42 and is deleted, while "SPLSH12345_a" parses to 12345
                // and is kept.
                if (type == "SPLSH" && uint.TryParse(id, out idValue) && idValue < 9000) //Remove bad splash screens
                {
                    File.Delete(images[i]);
                }
            }
        }

        /// <summary>
        /// Load handler: it wires events and builds the parts of the UI that InitializeComponent
        /// does not create, so it runs after the constructor has built the controls.
        /// </summary>
        private async void frmConfig_Load(object sender, EventArgs e)
        {
            Icon = Globals.GetAppIcon();
            settings.NullValueHandling = NullValueHandling.Include;
            settings.DefaultValueHandling = DefaultValueHandling.Populate;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            this.toolStrip1.ImageList = ToolBarIcons;
            this.mnuInvert2.Click += new System.EventHandler(this.ToolStripMenuItem_Invert_Click);
            this.mnuConfigNodeRemove2.Click += new System.EventHandler(this.ToolStripMenuItem_Remove_Click);
            string working;
            working = Globals.getWorkingDirectory();

            modulesUserControl11.ModulesLoaded += ModulesUserControl_ModulesLoaded;
            LoadControllerJsonFiles();
            mnuAddToConfig2.Text = "Add To Config";
            mnuAddArea.Text = "Add Area";
            mnuConfigNodeRemove.Text = "Remove";
            mnuInvert.Text = "Invert Signal";
            mnuNodeInfo.Text = "Information";

            // The module list and the device tree share the same five drag handlers, so drags in
            // either direction go through the same code.
            modulesUserControl11.DragDrop += Tree_DragDrop;
            modulesUserControl11.DragOver += Tree_DragOver;
            modulesUserControl11.DragEnter += Tree_DragEnter;
            modulesUserControl11.ItemDrag += Tree_ItemDrag;
            modulesUserControl11.QueryContinueDrag += Tree_QueryContinueDrag;
            tvDevice.DragDrop += Tree_DragDrop;
            tvDevice.DragOver += Tree_DragOver;
            tvDevice.DragEnter += Tree_DragEnter;
            tvDevice.ItemDrag += Tree_ItemDrag;
            tvDevice.QueryContinueDrag += Tree_QueryContinueDrag;
            // AllowDrop is set here for the device tree so that DragEnter and DragDrop are raised
            // on it.
            tvDevice.AllowDrop = true;
            noteDictionary = new NoteDictionary();
            RestoreSplitterPositions();

            // The root node is looked up by the key "DeviceRoot" and added only when missing, so
            // loading again does not add a second root.
            if (tvDevice.Nodes["DeviceRoot"] == null)
            {
                tvDevice.Nodes.Add(CreateBaseDeviceNode());
            }

            tabMain.TabPages.Remove(tabConsole); //Removing outdated console and USB port tab
            lvwConnections.Visible = false;

            // Painting and every mouse action on the handset picture are handled by this form's
            // methods, which share the drag, resize, zoom and pan fields.
            GraphicBox.Paint += Paint_Handset;
            GraphicBox.MouseClick += GraphicBox_MouseClick;
            GraphicBox.MouseDown += GraphicBox_MouseDown;
            GraphicBox.MouseMove += GraphicBox_MouseMove;
            GraphicBox.MouseUp += GraphicBox_MouseUp;
            GraphicBox.MouseDoubleClick += GraphicBox_MouseDoubleClick;
            GraphicBox.MouseWheel += GraphicBox_MouseWheel;
            // WinForms sends mouse wheel messages to the focused control, so focusing the picture
            // on hover lets GraphicBox_MouseWheel receive them without a click.
            GraphicBox.MouseEnter += (s, ev) => { if (!GraphicBox.Focused) GraphicBox.Focus(); };

            btnZoomIn = new Button { Text = "+", Font = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold), Size = new System.Drawing.Size(30, 30), FlatStyle = FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(220, 220, 220), Cursor = Cursors.Hand };
            btnZoomOut = new Button { Text = "−", Font = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold), Size = new System.Drawing.Size(30, 30), FlatStyle = FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(220, 220, 220), Cursor = Cursors.Hand };
            btnZoomReset = new Button { Text = "⊙", Font = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold), Size = new System.Drawing.Size(30, 30), FlatStyle = FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(220, 220, 220), Cursor = Cursors.Hand };
            btnZoomIn.FlatAppearance.BorderSize = 1; btnZoomOut.FlatAppearance.BorderSize = 1; btnZoomReset.FlatAppearance.BorderSize = 1;
            btnZoomIn.Anchor = btnZoomOut.Anchor = btnZoomReset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The buttons sit 38 px from the picture's right edge and are stacked 32 px apart at y
            // 6, 38 and 70. The top-right anchor keeps them against the right edge when the
            // picture resizes.
            btnZoomIn.Location = new Point(GraphicBox.Width - 38, 6);
            btnZoomOut.Location = new Point(GraphicBox.Width - 38, 38);
            btnZoomReset.Location = new Point(GraphicBox.Width - 38, 70);
            // Clamped at MaxViewZoom: four clicks from 1.0 give 1.6, and one click from 3.9 gives
            // 4.0 rather than 4.05.
            btnZoomIn.Click += (s, ev) => { handsetViewZoom = Math.Min(MaxViewZoom, handsetViewZoom + ZoomStep); GraphicBox.Invalidate(); };
            // Clamped at MinViewZoom, so one click from 0.3 gives 0.25 rather than 0.15.
            // Invalidate asks for a repaint with the new factor.
            btnZoomOut.Click += (s, ev) => { handsetViewZoom = Math.Max(MinViewZoom, handsetViewZoom - ZoomStep); GraphicBox.Invalidate(); };
            btnZoomReset.Click += (s, ev) => { handsetViewZoom = 1.0f; handsetViewPanOffset = PointF.Empty; GraphicBox.Invalidate(); };
            GraphicBox.Controls.Add(btnZoomIn);
            GraphicBox.Controls.Add(btnZoomOut);
            GraphicBox.Controls.Add(btnZoomReset);

            // DoubleBuffered is a protected Control property, so reflection with NonPublic is
            // needed to turn it on for the PictureBox; with it on, repaints during drags and zooms
            // draw off-screen first, which reduces flicker.
            typeof(PictureBox).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, GraphicBox, new object[] { true });

            this.settingsViewUserControl.SettingValueChanged += SettingsViewUserControl_SettingValueChanged;

            // The second panel of splitContainer3 starts hidden.
            splitContainer3.Panel2Collapsed = true;

            // Serial port and device setup run after the picture and settings handlers are
            // attached.
            SerialPortInit();
            DeviceInit();
            this.Dock = DockStyle.Fill;
            
            btnClearSearch.Text = "✖";
            btnClearSearch.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Bold);
            // 23 high: Mono draws no line of a 9 pt glyph in a button 21 pixels high.
            btnClearSearch.Size = new System.Drawing.Size(21, 23);
            btnClearSearch.FlatStyle = FlatStyle.Flat;
            btnClearSearch.Cursor = Cursors.Hand;
            // The search buttons are placed relative to the search box's right edge, at offsets
            // +20, +50, +70 and +100, so they line up to the right of the box in that order:
            // clear, up, down, close.
            btnClearSearch.Location = new System.Drawing.Point(searchBox.Right + 20, 11);
            btnClearSearch.TabStop = false;
            btnClearSearch.Visible = true;
            btnClearSearch.FlatAppearance.BorderSize = 0;
            btnClearSearch.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            btnClearSearch.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;

            btnCloseSearch.Text = "✖";
            btnCloseSearch.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Bold);
            btnCloseSearch.Size = new System.Drawing.Size(21, 23);
            btnCloseSearch.FlatStyle = FlatStyle.Flat;
            btnCloseSearch.Cursor = Cursors.Hand;
            btnCloseSearch.Location = new System.Drawing.Point(searchBox.Right + 100, 11);
            btnCloseSearch.TabStop = false;
            btnCloseSearch.Visible = true;
            btnCloseSearch.FlatAppearance.BorderSize = 0;
            btnCloseSearch.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            btnCloseSearch.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;

            btnUpSearch.Text = "↑";
            btnUpSearch.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Bold);
            btnUpSearch.Size = new System.Drawing.Size(21, 23);
            btnUpSearch.FlatStyle = FlatStyle.Flat;
            btnUpSearch.Cursor = Cursors.Hand;
            btnUpSearch.Location = new System.Drawing.Point(searchBox.Right + 50, 11);
            btnUpSearch.TabStop = false;
            btnUpSearch.Visible = true;
            btnUpSearch.FlatAppearance.BorderSize = 0;
            btnUpSearch.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            btnUpSearch.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;

            btnDownSearch.Text = "↓";
            btnDownSearch.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Bold);
            btnDownSearch.Size = new System.Drawing.Size(21, 23);
            btnDownSearch.FlatStyle = FlatStyle.Flat;
            btnDownSearch.Cursor = Cursors.Hand;
            btnDownSearch.Location = new System.Drawing.Point(searchBox.Right + 70, 11);
            btnDownSearch.TabStop = false;
            btnDownSearch.Visible = true;
            btnDownSearch.FlatAppearance.BorderSize = 0;
            btnDownSearch.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            btnDownSearch.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;

            LblSearch.BackColor = System.Drawing.Color.Transparent;
            // Placed from the search box width rather than its right edge: a box 300 px wide puts
            // the label at x 192.
            LblSearch.Location = new System.Drawing.Point(searchBox.Width - 108, 15);

            // Keyboard handling and the undo/redo notification are attached last, after every
            // control they may touch has been set up.
            this.KeyDown += MainForm_KeyDown;
            UndoRedoManager.UndoRedoPerformed += UndoRedoManager_UndoRedoPerformed;
        }

        /// <summary>
        /// Handles a single click on the handset picture. A left click on a drawn control selects
        /// that control. A right click only records it while diagMenu is still null. A left click
        /// elsewhere inside the casing rectangle selects the casing module.
        /// </summary>
        private void GraphicBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Skips the click that ends a drag or a resize, so moving or sizing a PTS button does
            // not also select whatever lies under the pointer.
            if (ptsButtonDragOccurred || ptsButtonResizeOccurred) return;

            Point mousePosition = e.Location;
            var (clickedRectangle, clickedControl) = GetTopmostControlAtPoint(mousePosition);
            // Both checks are needed because the default tuple has an empty rectangle and a null
            // module when nothing was hit.
            if (!clickedRectangle.IsEmpty && clickedControl != null)
            {
                if (e.Button == MouseButtons.Left)
                    OnRectangleClick(clickedControl);
                else if (e.Button == MouseButtons.Right && diagMenu == null)
                    lastCtrl = clickedControl;
            }
            else if (e.Button == MouseButtons.Left && !currentCasingRect.IsEmpty
                     && currentCasingRect.Contains(mousePosition) && currentCasingModule != null)
            {
                // Snap click inside casing to the enclosing casing module
                Module snapTarget = currentCasingModule;
                // When the casing module is not of type 87, 84 or 76, the nearest ancestor of one
                // of those types is selected. If there is none, the casing module itself is used.
                if (snapTarget.moduleType != 87 && snapTarget.moduleType != 84 && snapTarget.moduleType != 76)
                {
                    var casingParent = snapTarget.AncestorWhere(x => x.moduleType == 87 || x.moduleType == 84 || x.moduleType == 76);
                    if (casingParent != null) snapTarget = casingParent;
                }
                OnRectangleClick(snapTarget);
            }
        }

        /// <summary>
        /// Returns the topmost PTS button module (moduleType == 86) whose bounding rect contains <paramref name="point"/>,
        /// or an empty tuple when no PTS button is there.
        /// </summary>
        private (Rectangle rect, Module ctrl) GetTopmostPtsButtonAtPoint(Point point)
        {
            (Rectangle rect, Module ctrl) result = default;
            // The whole list is scanned with no early exit, so a later matching entry replaces an
            // earlier one. When nothing matches, the default tuple (Rectangle.Empty, null) is
            // returned.
            foreach (var item in controlRectangles)
            {
                // Entries with a null button module, or any module type other than 86, are passed
                // over even when the point lies inside them.
                if (item.rect.Contains(point) && item.buttonModule != null && item.buttonModule.moduleType == 86)
                    result = item; // last match is topmost (drawn last)
            }
            return result;
        }

        /// <summary>
        /// Returns the topmost control whose bounding rect contains <paramref name="point"/>,
        /// or an empty tuple when there is none.
        /// </summary>
        private (System.Drawing.Rectangle, Module) GetTopmostControlAtPoint(System.Drawing.Point point)
        {
            (System.Drawing.Rectangle Rectangle, Module ctrl) topRectangle = default;

            // Unlike the PTS button search there is no type filter, so any entry whose rectangle
            // contains the point can be returned, including one whose module is null; callers
            // check both parts.
            foreach (var item in controlRectangles)
            {
                Rectangle rect = item.rect;
                if (rect.Contains(point))
                {
                    // Each later match overwrites the earlier one, so with overlapping rectangles
                    // the entry nearest the end of controlRectangles wins.
                    topRectangle = item;
                }
            }

            return topRectangle;
        }
    }
}
