namespace OBNOVO
{
    partial class ModulesUserControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.treeViewFast_modules = new TreeViewFast();
            this.SuspendLayout();
            // 
            // treeViewFast_modules
            // 
            this.treeViewFast_modules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewFast_modules.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeViewFast_modules.ItemHeight = 25;
            this.treeViewFast_modules.LineColor = System.Drawing.Color.DarkGray;
            this.treeViewFast_modules.Location = new System.Drawing.Point(0, 0);
            this.treeViewFast_modules.Margin = new System.Windows.Forms.Padding(0);
            this.treeViewFast_modules.Name = "treeViewFast_modules";
            this.treeViewFast_modules.ShowNodeToolTips = true;
            this.treeViewFast_modules.Size = new System.Drawing.Size(459, 538);
            this.treeViewFast_modules.TabIndex = 0;
            // 
            // ModulesUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeViewFast_modules);
            this.Name = "ModulesUserControl";
            this.Size = new System.Drawing.Size(459, 538);
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.ToolTip toolTip1;
        private TreeViewFast treeViewFast_modules;
    }
}
