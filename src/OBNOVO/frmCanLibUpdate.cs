/*
 * Builds a fixed-size dialog with two date pickers in code and, on Report, hands Globals.CANLib
 * and the picked range to branelorSupport.ReportUpdates, then closes with OK. Close or Escape ends
 * it as Cancel with no report.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Help › CANLib Update Information: asks for a date range and writes the CANLib update report
    /// for it.
    /// </summary>
    public class frmCanLibUpdate : Form
    {
        private DateTimePicker dtFrom;
        private DateTimePicker dtTo;

        public frmCanLibUpdate()
        {
            this.Text = "CANLib Update Information";
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(320, 130);

            var lblFrom = new Label { Text = "From:", Left = 20, Top = 23, Width = 60 };
            // The range starts one month before today and ends today until the user changes it.
            dtFrom = new DateTimePicker { Left = 90, Top = 20, Width = 210, Value = DateTime.Today.AddMonths(-1) };
            var lblTo = new Label { Text = "To:", Left = 20, Top = 58, Width = 60 };
            dtTo = new DateTimePicker { Left = 90, Top = 55, Width = 210, Value = DateTime.Today };

            var btnReport = new Button { Text = "Report", Left = 130, Top = 95, Width = 80 };
            btnReport.Click += BtnReport_Click;
            // Its Cancel result lets Close and Escape dismiss the dialog without a handler, while
            // Enter runs Report through AcceptButton.
            var btnClose = new Button { Text = "Close", Left = 220, Top = 95, Width = 80, DialogResult = DialogResult.Cancel };
            this.AcceptButton = btnReport;
            this.CancelButton = btnClose;

            this.Controls.Add(lblFrom);
            this.Controls.Add(dtFrom);
            this.Controls.Add(lblTo);
            this.Controls.Add(dtTo);
            this.Controls.Add(btnReport);
            this.Controls.Add(btnClose);
        }

        /// <summary>
        /// Any time of day in the pickers is dropped, so a "to" of 14:30 becomes 23:59:59.9999999
        /// on that day.
        /// </summary>
        private void BtnReport_Click(object sender, EventArgs e)
        {
            // The range covers the whole of the "to" day.
            branelorSupportReport.branelorSupport.ReportUpdates(Globals.CANLib, dtFrom.Value.Date, dtTo.Value.Date.AddDays(1).AddTicks(-1));
            // When shown as a dialog, setting this closes the form after the report returns.
            this.DialogResult = DialogResult.OK;
        }
    }
}
