using System.Windows.Forms;

namespace OBNOVO
{
    partial class frmConfig : System.Windows.Forms.Form
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the form's controls: the Config tab (palette, device tree, settings and the
        /// handset view), Upload/Download, Console, Summary and Warnings.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabConfig = new System.Windows.Forms.TabPage();
            this.tabUpDown = new System.Windows.Forms.TabPage();
            this.tabConsole = new System.Windows.Forms.TabPage();
            this.tabSummary = new System.Windows.Forms.TabPage();
            this.tabWarnings = new System.Windows.Forms.TabPage();
            this.TreeviewIcons = new System.Windows.Forms.ImageList(this.components);
            this.ToolBarIcons = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsHide = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.lblFeedback = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.lblVersion = new System.Windows.Forms.ToolStripLabel();
            this.pnlSearch = new System.Windows.Forms.Panel();
            this.LblSearch = new System.Windows.Forms.Label();
            this.searchBox = new System.Windows.Forms.TextBox();
            this.searchCount = new System.Windows.Forms.Label();
            this.btnClearSearch = new System.Windows.Forms.Button();
            this.btnUpSearch = new System.Windows.Forms.Button();
            this.btnDownSearch = new System.Windows.Forms.Button();
            this.btnCloseSearch = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.modulesUserControl11 = new OBNOVO.ModulesUserControl();
            this.tvDevice = new OBNOVO.TreeViewFast();
            this.label_InsertLine = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lvwConnections = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.settingsViewUserControl = new OBNOVO.settingsViewUserControl();
            this.GraphicBox = new System.Windows.Forms.PictureBox();
            this.serialPortUserControl = new GALLATRO.UserControls.serialPortUserControl();
            this.button_download = new System.Windows.Forms.Button();
            this.button_configRead = new System.Windows.Forms.Button();
            this.cb_loadFirmware = new System.Windows.Forms.CheckBox();
            this.Exl_Audio_Check = new System.Windows.Forms.CheckBox();
            this.chkVerbose = new System.Windows.Forms.CheckBox();
            this.lblCanlib = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.progressUpdate = new System.Windows.Forms.ProgressBar();
            this.progressBar_overall = new GALLATRO.Controls.TextProgressBar();
            this.richTextBox_downloadInfo = new System.Windows.Forms.RichTextBox();
            this.contextMenuStrip_richTextBox = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.txtConsole1 = new System.Windows.Forms.RichTextBox();
            this.cmdClearConsole = new System.Windows.Forms.Button();
            this.cmdListAllocated = new System.Windows.Forms.Button();
            this.cmdListU32 = new System.Windows.Forms.Button();
            this.cmdListModules = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.cmdGetIPS = new System.Windows.Forms.Button();
            this.cmdOLIMemory = new System.Windows.Forms.Button();
            this.cmdPWMs = new System.Windows.Forms.Button();
            this.cmdJsons = new System.Windows.Forms.Button();
            this.SummaryTb = new System.Windows.Forms.WebBrowser();
            this.txtSummary = new System.Windows.Forms.TextBox();
            this.btn_SumPrint = new System.Windows.Forms.Button();
            this.btn_Preview = new System.Windows.Forms.Button();
            this.JsonPrintbtn = new System.Windows.Forms.Button();
            this.colorPicker = new System.Windows.Forms.ColorDialog();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            //
            // image lists; the tree icons are loaded from the Files folder, the toolbar has blank placeholders
            //
            this.TreeviewIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.TreeviewIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.ToolBarIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ToolBarIcons.ImageSize = new System.Drawing.Size(16, 16);
            for (int i = 0; i < 4; i++) this.ToolBarIcons.Images.Add(new System.Drawing.Bitmap(16, 16));
            //
            // toolStrip1
            //
            this.tsHide.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsHide.ImageIndex = 3;
            this.tsHide.Name = "tsHide";
            this.tsHide.ToolTipText = "Hide the module panel";
            this.tsHide.Click += new System.EventHandler(this.tsHide_Click);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsHide, this.toolStripSeparator2, this.lblFeedback, this.toolStripSeparator3, this.lblVersion });
            this.toolStrip1.Name = "toolStrip1";
            //
            // pnlSearch
            //
            this.searchBox.Location = new System.Drawing.Point(160, 11);
            this.searchBox.Name = "searchBox";
            this.searchBox.Size = new System.Drawing.Size(200, 20);
            this.searchBox.TextChanged += new System.EventHandler(this.searchBox_TextChanged);
            this.searchBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.searchBox_KeyDown);
            this.LblSearch.AutoSize = true;
            this.LblSearch.Name = "LblSearch";
            this.LblSearch.Text = "Search:";
            this.searchCount.AutoSize = true;
            this.searchCount.Location = new System.Drawing.Point(490, 15);
            this.searchCount.Name = "searchCount";
            this.btnClearSearch.Name = "btnClearSearch";
            this.btnClearSearch.Click += new System.EventHandler(this.btnClearSearch_Click_1);
            this.btnUpSearch.Name = "btnUpSearch";
            this.btnUpSearch.Click += new System.EventHandler(this.btnUpSearch_Click);
            this.btnDownSearch.Name = "btnDownSearch";
            this.btnDownSearch.Click += new System.EventHandler(this.btnDownSearch_Click);
            this.btnCloseSearch.Name = "btnCloseSearch";
            this.btnCloseSearch.Click += new System.EventHandler(this.btnCloseSearch_Click);
            this.pnlSearch.Controls.AddRange(new System.Windows.Forms.Control[] { this.searchBox, this.LblSearch, this.searchCount, this.btnClearSearch, this.btnUpSearch, this.btnDownSearch, this.btnCloseSearch });
            this.pnlSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSearch.Name = "pnlSearch";
            this.pnlSearch.Size = new System.Drawing.Size(984, 40);
            this.pnlSearch.Visible = false;
            //
            // device tree with its insert line, the hidden connections list below it
            //
            this.tvDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDevice.HideSelection = false;
            this.tvDevice.ImageList = this.TreeviewIcons;
            this.tvDevice.Name = "tvDevice";
            this.tvDevice.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDevice_AfterSelect);
            this.tvDevice.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvDevice_NodeMouseClick);
            this.tvDevice.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvDevice_MouseDown);
            this.tvDevice.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvDevice_KeyDown);
            this.tvDevice.DragOver += new System.Windows.Forms.DragEventHandler(this.tvDevice_DragOver);
            this.label_InsertLine.BackColor = System.Drawing.Color.Black;
            this.label_InsertLine.Name = "label_InsertLine";
            this.label_InsertLine.Size = new System.Drawing.Size(150, 2);
            this.label_InsertLine.Visible = false;
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(20, 40);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = "Drag a controller from the module list to start a configuration";
            this.lvwConnections.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader3, this.columnHeader4, this.columnHeader5, this.columnHeader6, this.columnHeader7, this.columnHeader8 });
            this.lvwConnections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwConnections.FullRowSelect = true;
            this.lvwConnections.Name = "lvwConnections";
            this.lvwConnections.View = System.Windows.Forms.View.Details;
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.label_InsertLine);
            this.splitContainer4.Panel1.Controls.Add(this.lblMessage);
            this.splitContainer4.Panel1.Controls.Add(this.tvDevice);
            this.splitContainer4.Panel2.Controls.Add(this.lvwConnections);
            this.splitContainer4.Panel2Collapsed = true;
            //
            // settings grid beside the handset view
            //
            this.settingsViewUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingsViewUserControl.Name = "settingsViewUserControl";
            this.GraphicBox.BackColor = System.Drawing.Color.White;
            this.GraphicBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GraphicBox.Name = "GraphicBox";
            this.GraphicBox.TabStop = false;
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer3.Panel1.Controls.Add(this.settingsViewUserControl);
            this.splitContainer3.Panel2.Controls.Add(this.GraphicBox);
            this.splitContainer3.Size = new System.Drawing.Size(400, 500);
            this.splitContainer3.SplitterDistance = 240;
            //
            // splitContainer1: device tree | settings
            //
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer4);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer3);
            this.splitContainer1.Size = new System.Drawing.Size(780, 500);
            this.splitContainer1.SplitterDistance = 360;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            //
            // splitContainer2: module palette | the rest
            //
            this.modulesUserControl11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.modulesUserControl11.Name = "modulesUserControl11";
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.modulesUserControl11);
            this.splitContainer2.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainer2.Size = new System.Drawing.Size(984, 500);
            this.splitContainer2.SplitterDistance = 200;
            this.splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer2_SplitterMoved);
            //
            // tabConfig
            //
            this.tabConfig.Controls.Add(this.splitContainer2);
            this.tabConfig.Controls.Add(this.pnlSearch);
            this.tabConfig.Controls.Add(this.toolStrip1);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.Text = "Config";
            this.tabConfig.UseVisualStyleBackColor = true;
            //
            // tabUpDown
            //
            this.serialPortUserControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.serialPortUserControl.Name = "serialPortUserControl";
            this.serialPortUserControl.Size = new System.Drawing.Size(260, 500);
            this.serialPortUserControl.SerialPortSelected += new System.EventHandler<GALLATRO.UserControls.COMDevice>(this.serialPortUserControl_SerialPortSelected);
            this.button_download.Location = new System.Drawing.Point(270, 10);
            this.button_download.Name = "button_download";
            this.button_download.Size = new System.Drawing.Size(150, 28);
            this.button_download.Text = "Write Configuration";
            this.button_download.Click += new System.EventHandler(this.button_writeConfig_Click);
            this.button_configRead.Location = new System.Drawing.Point(430, 10);
            this.button_configRead.Name = "button_configRead";
            this.button_configRead.Size = new System.Drawing.Size(150, 28);
            this.button_configRead.Text = "Read Configuration";
            this.button_configRead.Click += new System.EventHandler(this.button_configRead_Click);
            this.cb_loadFirmware.AutoSize = true;
            this.cb_loadFirmware.Location = new System.Drawing.Point(270, 46);
            this.cb_loadFirmware.Name = "cb_loadFirmware";
            this.cb_loadFirmware.Text = "Load firmware";
            this.Exl_Audio_Check.AutoSize = true;
            this.Exl_Audio_Check.Location = new System.Drawing.Point(400, 46);
            this.Exl_Audio_Check.Name = "Exl_Audio_Check";
            this.Exl_Audio_Check.Text = "Exclude audio";
            this.chkVerbose.AutoSize = true;
            this.chkVerbose.Location = new System.Drawing.Point(530, 46);
            this.chkVerbose.Name = "chkVerbose";
            this.chkVerbose.Text = "Verbose";
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(270, 74);
            this.label1.Name = "label1";
            this.label1.Text = "File:";
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(310, 74);
            this.lblFileName.Name = "lblFileName";
            this.lblCanlib.AutoSize = true;
            this.lblCanlib.Location = new System.Drawing.Point(270, 94);
            this.lblCanlib.Name = "lblCanlib";
            this.progressBar_overall.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressBar_overall.Location = new System.Drawing.Point(270, 116);
            this.progressBar_overall.Name = "progressBar_overall";
            this.progressBar_overall.Size = new System.Drawing.Size(700, 23);
            this.progressBar_overall.Text = "";
            this.progressUpdate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressUpdate.Location = new System.Drawing.Point(270, 145);
            this.progressUpdate.Name = "progressUpdate";
            this.progressUpdate.Size = new System.Drawing.Size(700, 10);
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Text = "Clear";
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Text = "Copy to clipboard";
            this.contextMenuStrip_richTextBox.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.clearToolStripMenuItem, this.copyToClipboardToolStripMenuItem });
            this.contextMenuStrip_richTextBox.Name = "contextMenuStrip_richTextBox";
            this.richTextBox_downloadInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.richTextBox_downloadInfo.ContextMenuStrip = this.contextMenuStrip_richTextBox;
            this.richTextBox_downloadInfo.Location = new System.Drawing.Point(270, 162);
            this.richTextBox_downloadInfo.Name = "richTextBox_downloadInfo";
            this.richTextBox_downloadInfo.ReadOnly = true;
            this.richTextBox_downloadInfo.Size = new System.Drawing.Size(700, 330);
            this.tabUpDown.Controls.AddRange(new System.Windows.Forms.Control[] { this.richTextBox_downloadInfo, this.progressUpdate, this.progressBar_overall, this.lblCanlib, this.lblFileName, this.label1, this.chkVerbose, this.Exl_Audio_Check, this.cb_loadFirmware, this.button_configRead, this.button_download, this.serialPortUserControl });
            this.tabUpDown.Name = "tabUpDown";
            this.tabUpDown.Text = "Upload/Download";
            this.tabUpDown.UseVisualStyleBackColor = true;
            //
            // tabConsole
            //
            System.Windows.Forms.Button[] consoleButtons = { this.cmdClearConsole, this.cmdListAllocated, this.cmdListU32, this.cmdListModules, this.button1, this.cmdGetIPS, this.cmdOLIMemory, this.cmdPWMs, this.cmdJsons };
            string[] consoleTexts = { "Clear", "List Allocated", "List U32", "List Modules", "List Connections", "IPs", "OLI Memory", "PWMs", "JSONs" };
            for (int i = 0; i < consoleButtons.Length; i++)
            {
                consoleButtons[i].Location = new System.Drawing.Point(6 + i * 106, 6);
                consoleButtons[i].Size = new System.Drawing.Size(100, 26);
                consoleButtons[i].Text = consoleTexts[i];
            }
            this.cmdClearConsole.Click += new System.EventHandler(this.cmdClearConsole_Click);
            this.cmdListAllocated.Click += new System.EventHandler(this.cmdListAllocated_Click);
            this.cmdListU32.Click += new System.EventHandler(this.cmdListU32_Click);
            this.cmdListModules.Click += new System.EventHandler(this.cmdListModules_Click);
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.txtConsole1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtConsole1.Location = new System.Drawing.Point(6, 38);
            this.txtConsole1.Name = "txtConsole1";
            this.txtConsole1.Size = new System.Drawing.Size(964, 450);
            this.tabConsole.Controls.Add(this.txtConsole1);
            this.tabConsole.Controls.AddRange(consoleButtons);
            this.tabConsole.Name = "tabConsole";
            this.tabConsole.Text = "Console";
            this.tabConsole.UseVisualStyleBackColor = true;
            //
            // tabSummary
            //
            this.btn_SumPrint.Location = new System.Drawing.Point(6, 6);
            this.btn_SumPrint.Name = "btn_SumPrint";
            this.btn_SumPrint.Size = new System.Drawing.Size(100, 26);
            this.btn_SumPrint.Text = "Print";
            this.btn_SumPrint.Click += new System.EventHandler(this.btn_SumPrint_Click);
            this.btn_Preview.Location = new System.Drawing.Point(112, 6);
            this.btn_Preview.Name = "btn_Preview";
            this.btn_Preview.Size = new System.Drawing.Size(100, 26);
            this.btn_Preview.Text = "Print Preview";
            this.btn_Preview.Click += new System.EventHandler(this.btn_Preview_Click);
            this.JsonPrintbtn.Location = new System.Drawing.Point(218, 6);
            this.JsonPrintbtn.Name = "JsonPrintbtn";
            this.JsonPrintbtn.Size = new System.Drawing.Size(100, 26);
            this.JsonPrintbtn.Text = "JSON";
            this.JsonPrintbtn.Click += new System.EventHandler(this.JsonPrintbtn_Click);
            this.SummaryTb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.SummaryTb.Location = new System.Drawing.Point(6, 38);
            this.SummaryTb.Name = "SummaryTb";
            this.SummaryTb.Size = new System.Drawing.Size(964, 450);
            this.txtSummary.Multiline = true;
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Visible = false;
            this.tabSummary.Controls.AddRange(new System.Windows.Forms.Control[] { this.SummaryTb, this.txtSummary, this.btn_SumPrint, this.btn_Preview, this.JsonPrintbtn });
            this.tabSummary.Name = "tabSummary";
            this.tabSummary.Text = "Summary";
            this.tabSummary.UseVisualStyleBackColor = true;
            //
            // tabWarnings
            //
            this.tabWarnings.Name = "tabWarnings";
            this.tabWarnings.Text = "Warnings";
            this.tabWarnings.UseVisualStyleBackColor = true;
            //
            // tabMain
            //
            this.tabMain.Controls.Add(this.tabConfig);
            this.tabMain.Controls.Add(this.tabUpDown);
            this.tabMain.Controls.Add(this.tabConsole);
            this.tabMain.Controls.Add(this.tabSummary);
            this.tabMain.Controls.Add(this.tabWarnings);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.SelectedIndexChanged += new System.EventHandler(this.tabselectedIndexChanged);
            this.tabMain.Resize += new System.EventHandler(this.tabMain_Resize);
            //
            // frmConfig
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(992, 560);
            this.Controls.Add(this.tabMain);
            this.KeyPreview = true;
            this.Name = "frmConfig";
            this.Text = "Configuration";
            this.Load += new System.EventHandler(this.frmConfig_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
