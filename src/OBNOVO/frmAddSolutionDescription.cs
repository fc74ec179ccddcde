/*
 * A small dialog that asks for a free-text description. Save copies the rich text box contents
 * into UserInput, sets DialogResult to OK and closes the form. Cancel sets DialogResult to Cancel
 * and leaves UserInput unset, so it stays null unless Save was clicked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBNOVO
{
    public class frmAddSolutionDescription : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button saveDescBtn;
        private Button cancelDescBtn;
        private RichTextBox descInputTxtBox;

        /// <summary>
        /// The setter is private, so only the Save handler fills this; an empty box gives an empty
        /// string, not null.
        /// </summary>
        public string UserInput { get; private set; }

        public frmAddSolutionDescription()
        {
            InitializeComponent();
        }

        private void frmAddSolutionDescription_Load(object sender, System.EventArgs e)
        {
           
        }

        private void saveDescBtn_Click(object sender, System.EventArgs e)
        {
            // Copied before Close so the text is still readable from the property after the form
            // is gone.
            UserInput = descInputTxtBox.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelDescBtn_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so this check normally skips and only
            // the base dispose runs.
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
            this.saveDescBtn = new System.Windows.Forms.Button();
            this.cancelDescBtn = new System.Windows.Forms.Button();
            this.descInputTxtBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // saveDescBtn
            // 
            this.saveDescBtn.Location = new System.Drawing.Point(242, 122);
            this.saveDescBtn.Name = "saveDescBtn";
            this.saveDescBtn.Size = new System.Drawing.Size(75, 23);
            this.saveDescBtn.TabIndex = 0;
            this.saveDescBtn.Text = "Save";
            this.saveDescBtn.UseVisualStyleBackColor = true;
            this.saveDescBtn.Click += new System.EventHandler(this.saveDescBtn_Click);
            // 
            // cancelDescBtn
            // 
            this.cancelDescBtn.Location = new System.Drawing.Point(161, 122);
            this.cancelDescBtn.Name = "cancelDescBtn";
            this.cancelDescBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelDescBtn.TabIndex = 1;
            this.cancelDescBtn.Text = "Cancel";
            this.cancelDescBtn.UseVisualStyleBackColor = true;
            this.cancelDescBtn.Click += new System.EventHandler(this.cancelDescBtn_Click);
            // 
            // descInputTxtBox
            // 
            this.descInputTxtBox.Location = new System.Drawing.Point(12, 12);
            this.descInputTxtBox.Name = "descInputTxtBox";
            this.descInputTxtBox.Size = new System.Drawing.Size(305, 92);
            this.descInputTxtBox.TabIndex = 2;
            this.descInputTxtBox.Text = "";
            // 
            // frmAddSolutionDescription
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 157);
            this.Controls.Add(this.descInputTxtBox);
            this.Controls.Add(this.cancelDescBtn);
            this.Controls.Add(this.saveDescBtn);
            this.Name = "frmAddSolutionDescription";
            this.Text = "Add Description";
            this.Load += new System.EventHandler(this.frmAddSolutionDescription_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
