using System.Drawing;
using System.Windows.Forms;
using SerialPortTools;

namespace GALLATRO.UserControls
{
	partial class serialPortUserControl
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
			this.listBox_connectedDevices = new System.Windows.Forms.ListBox();
			this.safeSerialPort1 = new SerialPortTools.SafeSerialPort();
			this.SuspendLayout();
			// 
			// listBox_connectedDevices
			// 
			this.listBox_connectedDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listBox_connectedDevices.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listBox_connectedDevices.FormattingEnabled = true;
			this.listBox_connectedDevices.IntegralHeight = false;
			this.listBox_connectedDevices.ItemHeight = 28;
			this.listBox_connectedDevices.Location = new System.Drawing.Point(0, 0);
			this.listBox_connectedDevices.Margin = new System.Windows.Forms.Padding(0);
			this.listBox_connectedDevices.Name = "listBox_connectedDevices";
			this.listBox_connectedDevices.Size = new System.Drawing.Size(266, 544);
			this.listBox_connectedDevices.TabIndex = 13;
			this.listBox_connectedDevices.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox_connectedDevices_DrawItem);
			this.listBox_connectedDevices.SelectedValueChanged += new System.EventHandler(this.listBox_connectedDevices_SelectedValueChanged);
			// 
			// serialPortUserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.listBox_connectedDevices);
			this.Name = "serialPortUserControl";
			this.Size = new System.Drawing.Size(266, 544);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
