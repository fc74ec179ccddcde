/*
 * A small name prompt whose OK button carries DialogResult.OK, so a click or Enter closes it. The
 * caller then reads cssName, which is the typed text with surrounding spaces removed.
 */
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Asks for the name of a custom CSS template (frmCssEdit "Add Custom Template").</summary>
    public class frmTemplateNumber : Form
    {
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Top };

        public string cssName => txtName.Text.Trim();

        public frmTemplateNumber()
        {
            Text = "Custom Template";
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(300, 110);
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(txtName);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
