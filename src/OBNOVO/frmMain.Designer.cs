using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using OBNOVO.Properties;
using GALLATRO.Tools;

namespace OBNOVO
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            menuStrip = new System.Windows.Forms.MenuStrip();
            fileMenu = new System.Windows.Forms.ToolStripMenuItem();
            mnuNew = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            openSolutionFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            mnuRecent = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            mnuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            exportV2toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exportAsXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exportAsZipToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            lockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            UnlockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            mnuPreferences = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            helpMenu = new System.Windows.Forms.ToolStripMenuItem();
            contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            canlibUpdateInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            canlibSupportInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            supportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            wavToBinConverterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            userLevelsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            essentialUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            intermediateUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            advancedUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolTip = new System.Windows.Forms.ToolTip(components);
            textProgressBar_update = new GALLATRO.Controls.TextProgressBar();
            _textProgressSWBar_Update = new GALLATRO.Controls.TextProgressBar();
            userLeveLbl = new System.Windows.Forms.Label();
            btnRestart = new System.Windows.Forms.Button();
            lblCanUpdated = new System.Windows.Forms.Label();
            menuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // menuStrip
            // 
            menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { fileMenu, helpMenu, userLevelsToolStripMenuItem });
            menuStrip.Location = new System.Drawing.Point(0, 0);
            menuStrip.Name = "menuStrip";
            menuStrip.Size = new System.Drawing.Size(992, 24);
            menuStrip.TabIndex = 0;
            menuStrip.Text = "MenuStrip";
            menuStrip.ItemClicked += menuStrip_ItemClicked;
            // 
            // fileMenu
            // 
            fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuNew, toolStripMenuItem1, openSolutionFileToolStripMenuItem, mnuRecent, toolStripSeparator3, saveToolStripMenuItem, mnuSaveAs, exportV2toolStripMenuItem, exportAsXMLToolStripMenuItem, exportAsZipToolStripMenuItem, toolStripSeparator2, lockMenuItem, UnlockMenuItem, toolStripSeparator4, mnuPreferences, toolStripSeparator1, exitToolStripMenuItem });
            fileMenu.ImageTransparentColor = System.Drawing.SystemColors.ActiveBorder;
            fileMenu.Name = "fileMenu";
            fileMenu.Size = new System.Drawing.Size(37, 20);
            fileMenu.Text = "&File";
            fileMenu.Click += fileMenu_Click;
            // 
            // mnuNew
            // 
            mnuNew.Image = (System.Drawing.Image)resources.GetObject("mnuNew.Image");
            mnuNew.Name = "mnuNew";
            mnuNew.Size = new System.Drawing.Size(188, 22);
            mnuNew.Text = "&New";
            mnuNew.Click += mnuNew_Click;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Image = (System.Drawing.Image)resources.GetObject("toolStripMenuItem1.Image");
            toolStripMenuItem1.ImageTransparentColor = System.Drawing.Color.Black;
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
            toolStripMenuItem1.Size = new System.Drawing.Size(188, 22);
            toolStripMenuItem1.Text = "&Open";
            toolStripMenuItem1.Click += OpenFile;
            // 
            // openSolutionFileToolStripMenuItem
            // 
            openSolutionFileToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("openSolutionFileToolStripMenuItem.Image");
            openSolutionFileToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Black;
            openSolutionFileToolStripMenuItem.Name = "openSolutionFileToolStripMenuItem";
            openSolutionFileToolStripMenuItem.ShowShortcutKeys = false;
            openSolutionFileToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            openSolutionFileToolStripMenuItem.Text = "Open Solution File";
            openSolutionFileToolStripMenuItem.Click += openSolutionFileToolStripMenuItem_Click_1;
            // 
            // mnuRecent
            // 
            mnuRecent.Name = "mnuRecent";
            mnuRecent.Size = new System.Drawing.Size(188, 22);
            mnuRecent.Text = "R&ecent";
            mnuRecent.Click += mnuRecent_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(185, 6);
            // 
            // saveToolStripMenuItem
            // 
            saveToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("saveToolStripMenuItem.Image");
            saveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Black;
            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            saveToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            saveToolStripMenuItem.Text = "&Save";
            saveToolStripMenuItem.Click += saveToolStripMenuItem_Click;
            // 
            // mnuSaveAs
            // 
            mnuSaveAs.Name = "mnuSaveAs";
            mnuSaveAs.Size = new System.Drawing.Size(188, 22);
            mnuSaveAs.Text = "Save &As";
            mnuSaveAs.Click += mnuSaveAs_Click;
            // 
            // exportV2toolStripMenuItem
            // 
            exportV2toolStripMenuItem.Name = "exportV2toolStripMenuItem";
            exportV2toolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            exportV2toolStripMenuItem.Text = "Export Solution File";
            exportV2toolStripMenuItem.Click += exportV2ToolStripMenuItem_Click;
            // 
            // exportAsXMLToolStripMenuItem
            // 
            exportAsXMLToolStripMenuItem.Name = "exportAsXMLToolStripMenuItem";
            exportAsXMLToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            exportAsXMLToolStripMenuItem.Text = "Export As XML";
            exportAsXMLToolStripMenuItem.Visible = false;
            exportAsXMLToolStripMenuItem.Click += mnuExportXml_Click;
            // 
            // exportAsZipToolStripMenuItem
            // 
            exportAsZipToolStripMenuItem.Name = "exportAsZipToolStripMenuItem";
            exportAsZipToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            exportAsZipToolStripMenuItem.Text = "Export As Zip";
            exportAsZipToolStripMenuItem.Click += exportAsZipToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(185, 6);
            // 
            // lockMenuItem
            // 
            lockMenuItem.Name = "lockMenuItem";
            lockMenuItem.Size = new System.Drawing.Size(188, 22);
            lockMenuItem.Text = "Lock Configuration";
            lockMenuItem.Click += lockMenuItem_Click;
            // 
            // UnlockMenuItem
            // 
            UnlockMenuItem.Name = "UnlockMenuItem";
            UnlockMenuItem.Size = new System.Drawing.Size(188, 22);
            UnlockMenuItem.Text = "Unlock Configuration";
            UnlockMenuItem.Click += UnlockMenuItem_Click;
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(185, 6);
            // 
            // mnuPreferences
            // 
            mnuPreferences.Name = "mnuPreferences";
            mnuPreferences.Size = new System.Drawing.Size(188, 22);
            mnuPreferences.Text = "&Preferences";
            mnuPreferences.Click += mnuPreferences_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(185, 6);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            exitToolStripMenuItem.Text = "E&xit";
            exitToolStripMenuItem.Click += ExitToolsStripMenuItem_Click;
            // 
            // helpMenu
            // 
            helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { contentsToolStripMenuItem, checkForUpdatesToolStripMenuItem, canlibUpdateInformationToolStripMenuItem, canlibSupportInformationToolStripMenuItem, supportToolStripMenuItem, toolStripSeparator5, wavToBinConverterToolStripMenuItem, toolStripMenuItem2, exportToolStripMenuItem });
            helpMenu.Name = "helpMenu";
            helpMenu.Size = new System.Drawing.Size(44, 20);
            helpMenu.Text = "&Help";
            helpMenu.Click += helpMenu_Click;
            // 
            // contentsToolStripMenuItem
            // 
            contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
            contentsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F1;
            contentsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            contentsToolStripMenuItem.Text = "About";
            contentsToolStripMenuItem.Click += contentsToolStripMenuItem_Click;
            contentsToolStripMenuItem.MouseDown += contentsToolStripMenuItem_MouseDown;
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            checkForUpdatesToolStripMenuItem.Text = "Check For Updates";
            checkForUpdatesToolStripMenuItem.Click += checkForUpdatesToolStripMenuItem_Click;
            // 
            // canlibUpdateInformationToolStripMenuItem
            // 
            canlibUpdateInformationToolStripMenuItem.Name = "canlibUpdateInformationToolStripMenuItem";
            canlibUpdateInformationToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            canlibUpdateInformationToolStripMenuItem.Text = "CANLib Update Information";
            canlibUpdateInformationToolStripMenuItem.Click += canlibUpdateInformationToolStripMenuItem_Click;
            // 
            // canlibSupportInformationToolStripMenuItem
            // 
            canlibSupportInformationToolStripMenuItem.Name = "canlibSupportInformationToolStripMenuItem";
            canlibSupportInformationToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            canlibSupportInformationToolStripMenuItem.Text = "CANLib Support Information";
            canlibSupportInformationToolStripMenuItem.Click += canlibSupportInformationToolStripMenuItem_Click;
            // 
            // supportToolStripMenuItem
            // 
            supportToolStripMenuItem.Name = "supportToolStripMenuItem";
            supportToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            supportToolStripMenuItem.Text = "Support Documentation";
            supportToolStripMenuItem.Click += supportToolStripMenuItem_Click;
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new System.Drawing.Size(223, 6);
            // 
            // wavToBinConverterToolStripMenuItem
            // 
            wavToBinConverterToolStripMenuItem.Name = "wavToBinConverterToolStripMenuItem";
            wavToBinConverterToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            wavToBinConverterToolStripMenuItem.Text = "WAV to BIN Converter";
            wavToBinConverterToolStripMenuItem.Click += wavToBinConverterToolStripMenuItem_Click;
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(226, 22);
            toolStripMenuItem2.Text = "Clear Device External Flash";
            toolStripMenuItem2.Click += toolStripMenuItem_ClearExtFlash_Click;
            // 
            // exportToolStripMenuItem
            // 
            exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            exportToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            exportToolStripMenuItem.Text = "Export Solution V1";
            exportToolStripMenuItem.Click += exportToolStripMenuItem_Click;
            // 
            // userLevelsToolStripMenuItem
            // 
            userLevelsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { essentialUserToolStripMenuItem, intermediateUserToolStripMenuItem, advancedUserToolStripMenuItem });
            userLevelsToolStripMenuItem.Name = "userLevelsToolStripMenuItem";
            userLevelsToolStripMenuItem.Size = new System.Drawing.Size(74, 20);
            userLevelsToolStripMenuItem.Text = "User levels";
            userLevelsToolStripMenuItem.Visible = false;
            // 
            // essentialUserToolStripMenuItem
            // 
            essentialUserToolStripMenuItem.Name = "essentialUserToolStripMenuItem";
            essentialUserToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            essentialUserToolStripMenuItem.Tag = "10";
            essentialUserToolStripMenuItem.Text = "Essential User";
            // 
            // intermediateUserToolStripMenuItem
            // 
            intermediateUserToolStripMenuItem.Name = "intermediateUserToolStripMenuItem";
            intermediateUserToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            intermediateUserToolStripMenuItem.Tag = "5";
            intermediateUserToolStripMenuItem.Text = "Intermediate User";
            // 
            // advancedUserToolStripMenuItem
            // 
            advancedUserToolStripMenuItem.Name = "advancedUserToolStripMenuItem";
            advancedUserToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            advancedUserToolStripMenuItem.Tag = "0";
            advancedUserToolStripMenuItem.Text = "Advanced User";
            // 
            // textProgressBar_update
            // 
            textProgressBar_update.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            textProgressBar_update.ForeColor = SystemColors.ControlText;
            textProgressBar_update.Location = new System.Drawing.Point(657, 1);
            textProgressBar_update.Name = "textProgressBar_update";
            textProgressBar_update.OverlayFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            textProgressBar_update.Size = new System.Drawing.Size(150, 22);
            textProgressBar_update.TabIndex = 2;
            textProgressBar_update.Text = "";
            // 
            // _textProgressSWBar_Update
            // 
            _textProgressSWBar_Update.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _textProgressSWBar_Update.ForeColor = SystemColors.ControlText;
            _textProgressSWBar_Update.Location = new System.Drawing.Point(501, 1);
            _textProgressSWBar_Update.Name = "_textProgressSWBar_Update";
            _textProgressSWBar_Update.OverlayFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _textProgressSWBar_Update.Size = new System.Drawing.Size(150, 22);
            _textProgressSWBar_Update.TabIndex = 4;
            _textProgressSWBar_Update.Text = "";
            _textProgressSWBar_Update.Visible = false;
            // 
            // userLeveLbl
            // 
            userLeveLbl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            userLeveLbl.AutoSize = true;
            userLeveLbl.BackColor = SystemColors.ControlLightLight;
            userLeveLbl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            userLeveLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            userLeveLbl.ForeColor = SystemColors.MenuText;
            userLeveLbl.Location = new System.Drawing.Point(813, 1);
            userLeveLbl.Name = "userLeveLbl";
            userLeveLbl.Size = new System.Drawing.Size(86, 20);
            userLeveLbl.TabIndex = 6;
            userLeveLbl.Text = "User level: ";
            // 
            // btnRestart
            // 
            btnRestart.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnRestart.Location = new System.Drawing.Point(732, 0);
            btnRestart.Name = "btnRestart";
            btnRestart.Size = new System.Drawing.Size(75, 23);
            btnRestart.TabIndex = 8;
            btnRestart.Text = "Restart Now";
            btnRestart.UseVisualStyleBackColor = true;
            btnRestart.Visible = false;
            btnRestart.Click += btnRestart_Click;
            // 
            // lblCanUpdated
            // 
            lblCanUpdated.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblCanUpdated.AutoSize = true;
            lblCanUpdated.BackColor = System.Drawing.Color.Transparent;
            lblCanUpdated.ForeColor = userLeveLbl.ForeColor;
            lblCanUpdated.Location = new System.Drawing.Point(657, 4);
            lblCanUpdated.Name = "lblCanUpdated";
            lblCanUpdated.Size = new System.Drawing.Size(86, 13);
            lblCanUpdated.TabIndex = 9;
            lblCanUpdated.Text = "CANLib Updated";
            lblCanUpdated.Visible = false;
            // 
            // frmMain
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            ClientSize = new System.Drawing.Size(992, 584);
            Controls.Add(btnRestart);
            Controls.Add(lblCanUpdated);
            Controls.Add(_textProgressSWBar_Update);
            Controls.Add(textProgressBar_update);
            Controls.Add(userLeveLbl);
            Controls.Add(menuStrip);
            IsMdiContainer = true;
            MainMenuStrip = menuStrip;
            Name = "frmMain";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "WDCNX Configuration Editor";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            FormClosing += frmMain_FormClosing;
            Load += frmMain_Load;
            KeyDown += frmMain_KeyDown;
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private MenuStrip menuStrip;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem openSolutionFileToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpMenu;
        private ToolStripMenuItem contentsToolStripMenuItem;
        private ToolTip toolTip;
        private ToolStripMenuItem mnuRecent;
        private ToolStripMenuItem mnuSaveAs;
        private ToolStripMenuItem mnuNew;
        private ToolStripMenuItem mnuPreferences;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private GALLATRO.Controls.TextProgressBar textProgressBar_update;
        private GALLATRO.Controls.TextProgressBar _textProgressSWBar_Update;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private Label userLeveLbl;
        private ToolStripMenuItem supportToolStripMenuItem;
        private ToolStripMenuItem UnlockMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem lockMenuItem;
        private ToolStripMenuItem userLevelsToolStripMenuItem;
        private ToolStripMenuItem essentialUserToolStripMenuItem;
        private ToolStripMenuItem intermediateUserToolStripMenuItem;
        private ToolStripMenuItem advancedUserToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem exportV2toolStripMenuItem;
        private ToolStripMenuItem exportToolStripMenuItem;
        private ToolStripMenuItem exportAsXMLToolStripMenuItem;
        private ToolStripMenuItem exportAsZipToolStripMenuItem;
        private ToolStripMenuItem canlibUpdateInformationToolStripMenuItem;
        private ToolStripMenuItem canlibSupportInformationToolStripMenuItem;
        private ToolStripMenuItem wavToBinConverterToolStripMenuItem;
        private Button btnRestart;
        private Label lblCanUpdated;
    }
}
