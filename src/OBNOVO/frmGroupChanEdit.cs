/*
 * An editor for a button-group setting. It shows one grid row per latching module in
 * multiple-enable mode, with checkbox columns A to L for its channels. On load, it blanks the
 * channels the module's Channel config does not offer and ticks the module/channel pairs already
 * stored in the setting. Clicks toggle the enabled boxes by hand because the grid is read-only.
 * Save rebuilds the pair list from every ticked box and writes it back into setting.valueObject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBNOVO
{
    public class frmGroupChanEdit : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button cmdCancel;
        private Button cmdSave;
        private DataGridView dataGridView1;
        private DataGridViewTextBoxColumn Column1;
        /// <summary>
        /// The setting being edited; its valueObject must hold a globalOPFuncIDChanType, since both
        /// loading and saving rely on that.
        /// </summary>
        public Config setting { get; set; }
        public IEnumerable<Module> modules { get; set; }
        public frmGroupChanEdit(Config setting, IEnumerable<Module> modules)
        {
            InitializeComponent();
            this.setting = setting;
            this.modules = modules;
            // The designer's text column sits at index 0, so these twelve columns take indexes 1
            // to 12, and column index minus one is the channel number used on load and save.
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "A" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "B" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "C" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "D" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "E" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "F" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "G" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "H" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "I" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "J" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "K" });
            this.dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "L" });

            // Both handlers rely on a null cell value meaning the channel is disabled for that
            // row.
            this.dataGridView1.CellPainting += DataGridView1_CellPainting;
            this.dataGridView1.CellClick += DataGridView1_CellClick;
        }
        private void frmGroupChanEdit_Load(object sender, EventArgs e)
        {
            this.Icon = Globals.GetAppIcon();
            // Filling comes first because AutoSizeForm sizes the form from the resulting row
            // count.
            FillLvwSettings();
            AutoSizeForm();
        }

        private void AutoSizeForm()
        {
            int rowHeight = 22;       // approximate row height
            int headerHeight = 25;    // DataGridView header height
            int bottomControls = 50;  // buttons and margins
            int rowCount = this.dataGridView1.Rows.Count;

            // Show between 3 and 20 rows
            int visibleRows = Math.Max(3, Math.Min(rowCount, 20));
            // Fixed allowances are added per row, for the header and for the buttons, plus 30. For
            // example, 5 rows give 5*22+25+50+30 = 215; no rows still count as 3, giving 171; 30
            // rows are capped at 20, giving 545.
            int formHeight = visibleRows * rowHeight + headerHeight + bottomControls + 30;

            // Limit to screen height
            var screen = Screen.FromControl(this).WorkingArea;
            // Keeps the form at least 100 pixels shorter than the working area of the screen it is
            // on.
            formHeight = Math.Min(formHeight, screen.Height - 100);

            this.ClientSize = new Size(this.ClientSize.Width, formHeight);
        }
        private void FillLvwSettings()
        {
            // Only modules of the latching-36 type that are in EnableMultiple mode get a row;
            // others cannot appear in the saved group.
            foreach (var module in this.modules.Where(x => x.moduleType == (Byte)globalLibrary.eModuleType.mtLatching36 && x.moduleModeNum == (UInt32)globalLibrary.eLatchingMode.EnableMultiple))
            {
                DataGridViewRow row = new DataGridViewRow();
                int rowIndex = this.dataGridView1.Rows.Add(row);
                this.dataGridView1.Rows[rowIndex].Tag = module;
                this.dataGridView1.Rows[rowIndex].Cells[0].Value = module.FriendlyName;
                // Column A is always enabled, whatever the Channel config offers.
                this.dataGridView1.Rows[rowIndex].Cells[1].Value = false;
                // The first Channel config that reports itself available decides which of columns
                // B to L are offered.
                IEnumerable<Config> configs = module.Configs.Where(x => x.name == "Channel");
                Config channelConfig = null;
                foreach (var config in configs)
                {
                    if (config.IsAvailable())
                    {
                        channelConfig = config;
                        break;
                    }
                }
                if (channelConfig != null)
                {
                    int i = 2;
                    while (i < this.dataGridView1.ColumnCount)
                    {
                        // A column is enabled only when some enum pair's description equals its
                        // header letter; otherwise the null value marks it disabled.
                        if (!channelConfig.enumPairs.Exists(x => x.description == row.Cells[i].OwningColumn.HeaderText))
                        {
                            this.dataGridView1.Rows[rowIndex].Cells[i].Value = null;
                        }
                        else
                        {
                            this.dataGridView1.Rows[rowIndex].Cells[i].Value = false;
                        }
                        i++;
                    }
                }
            }
            this.dataGridView1.AutoResizeColumns();
            // Existing selections are applied only after all rows exist, because each one is
            // matched to a row by its Tag.
            globalOPFuncIDChanType value = (globalOPFuncIDChanType)this.setting.valueObject;

            foreach (globalOPFuncIDChanType.opFuncModChan item in value.GroupModChans)
            {
                int i = 0;
                for (; i < this.dataGridView1.RowCount; i++)
                {
                    // Finds the row whose Tag is this item's module; a stored module without a row
                    // leaves i equal to RowCount, and the item is skipped.
                    if (this.dataGridView1.Rows[i].Tag as Module == item.module)
                    {
                        break;
                    }
                }
                if (i < this.dataGridView1.RowCount)
                {
                    // Channel numbers map to columns by adding one: channel 0 ticks A, and channel
                    // 3 ticks D.
                    this.dataGridView1.Rows[i].Cells[1 + item.channel].Value = true;
                }
            }
        }

        private void DataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // If the cell is disabled (null value), just paint the background
            if (e.Value == null)
            {
                // Painting only the background hides the checkbox, so disabled channels look
                // empty.
                e.PaintBackground(e.ClipBounds, true);
                e.Handled = true;
            }
        }
        private void DataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks report -1 for the row or column and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            DataGridViewCell cell = this.dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // The text column and disabled cells with null values are not toggled; the cast below
            // expects enabled boxes to hold a bool.
            if (cell is DataGridViewCheckBoxCell && cell.Value != null)
            {
                if ((Boolean)cell.Value)
                { 
                    cell.Value = false;
                }
                else
                {
                    cell.Value = true;
                }
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Closes without touching setting, so the stored group stays as it was.
            Close();
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            List<globalOPFuncIDChanType.opFuncModChan> chans = new List<globalOPFuncIDChanType.opFuncModChan>();
            foreach (DataGridViewRow row in this.dataGridView1.Rows)
            {
                if (row.Tag is Module)
                {
                    Module module = row.Tag as Module;
                    // Starts at 1 to skip the name column; disabled cells are null and never
                    // count.
                    for (int i = 1; i < this.dataGridView1.ColumnCount; i++)
                    {
                        if (row.Cells[i].Value != null && row.Cells[i].Value is Boolean && (Boolean)row.Cells[i].Value)
                        {
                            chans.Add(new globalOPFuncIDChanType.opFuncModChan()
                            {
                                module = module,
                                channel = (byte)(i - 1)
                            });
                        }
                    }
                }
            }
            // Always replaces the stored value, even with an empty list when nothing is ticked.
            globalOPFuncIDChanType value = new globalOPFuncIDChanType(chans);
            setting.valueObject = value;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows Form Designer generated code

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

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmdSave = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdSave
            // 
            this.cmdSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSave.Location = new System.Drawing.Point(534, 131);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(121, 31);
            this.cmdSave.TabIndex = 5;
            this.cmdSave.Text = "Save and Close";
            this.cmdSave.UseVisualStyleBackColor = true;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.Location = new System.Drawing.Point(662, 131);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(83, 31);
            this.cmdCancel.TabIndex = 7;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1});
            this.dataGridView1.Location = new System.Drawing.Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.Size = new System.Drawing.Size(743, 99);
            this.dataGridView1.TabIndex = 15;
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Output Function";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // frmGroupChanEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = false;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(767, 174);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSave);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGroupChanEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Button Group Edit";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmGroupChanEdit_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
