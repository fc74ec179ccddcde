using System.Windows.Forms;

namespace OBNOVO
{
    partial class frmConfig : System.Windows.Forms.Form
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

        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabUpDown;
        private System.Windows.Forms.TabPage tabSummary;
        public TreeViewFast tvDevice;
        private GALLATRO.UserControls.serialPortUserControl serialPortUserControl;
        private System.Windows.Forms.WebBrowser SummaryTb;
        private System.Windows.Forms.TabPage tabWarnings;
        private Panel pnlSearch;
        private TextBox searchBox;
        private Label searchCount;
        #endregion
    }
}
