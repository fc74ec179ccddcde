namespace OBNOVO
{
    partial class frmCssEdit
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
            this.webView = new System.Windows.Forms.WebBrowser();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdSave = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lvwTemplate = new System.Windows.Forms.ListView();
            this.colNum = new System.Windows.Forms.ColumnHeader();
            this.col = new System.Windows.Forms.ColumnHeader();
            this.cmdCustomTemplate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.Location = new System.Drawing.Point(17, 415);
            this.webView.MinimumSize = new System.Drawing.Size(20, 20);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(54, 54);
            this.webView.TabIndex = 1;
            this.webView.Visible = false;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(284, 428);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(83, 31);
            this.cmdCancel.TabIndex = 9;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdSave
            // 
            this.cmdSave.Location = new System.Drawing.Point(156, 428);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(121, 31);
            this.cmdSave.TabIndex = 8;
            this.cmdSave.Text = "Save and Close";
            this.cmdSave.UseVisualStyleBackColor = true;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Choose a template";
            // 
            // lvwTemplate
            // 
            this.lvwTemplate.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lvwTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvwTemplate.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colNum,
            this.col});
            this.lvwTemplate.FullRowSelect = true;
            this.lvwTemplate.HideSelection = false;
            this.lvwTemplate.Location = new System.Drawing.Point(16, 37);
            this.lvwTemplate.Name = "lvwTemplate";
            this.lvwTemplate.Size = new System.Drawing.Size(492, 372);
            this.lvwTemplate.TabIndex = 12;
            this.lvwTemplate.UseCompatibleStateImageBehavior = false;
            this.lvwTemplate.View = System.Windows.Forms.View.Details;
            this.lvwTemplate.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvwTemplate_ItemSelectionChanged);
            this.lvwTemplate.SelectedIndexChanged += new System.EventHandler(this.lvwTemplate_SelectedIndexChanged);
            this.lvwTemplate.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvwTemplate_MouseClick);
            // 
            // colNum
            // 
            this.colNum.Text = "Index";
            // 
            // col
            // 
            this.col.Text = "Template Name";
            this.col.Width = 290;
            // 
            // cmdCustomTemplate
            // 
            this.cmdCustomTemplate.Location = new System.Drawing.Point(17, 423);
            this.cmdCustomTemplate.Name = "cmdCustomTemplate";
            this.cmdCustomTemplate.Size = new System.Drawing.Size(91, 40);
            this.cmdCustomTemplate.TabIndex = 13;
            this.cmdCustomTemplate.Text = "Add Custom Template";
            this.cmdCustomTemplate.UseVisualStyleBackColor = true;
            this.cmdCustomTemplate.Visible = false;
            this.cmdCustomTemplate.Click += new System.EventHandler(this.cmdCustomTemplate_Click);
            // 
            // frmCssEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 482);
            this.Controls.Add(this.cmdCustomTemplate);
            this.Controls.Add(this.lvwTemplate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.webView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCssEdit";
            this.Text = "CSS Editor";
            this.Load += new System.EventHandler(this.frmCssEdit_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.WebBrowser webView;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdSave;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView lvwTemplate;
        private System.Windows.Forms.ColumnHeader col;
        private System.Windows.Forms.ColumnHeader colNum;
        private System.Windows.Forms.Button cmdCustomTemplate;
    }
}
