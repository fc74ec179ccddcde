using System.Linq;
using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>
    /// Asks which standby page view a new standby page takes: the button objects of the Standby T4
    /// item types. The choice is read from ViewType.
    /// </summary>
    public class frmStandbyT4Page : Form
    {
        public class PageViewType
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public override string ToString() => Name;
        }

        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public PageViewType ViewType => list.SelectedItem as PageViewType;

        /// <param name="page">The page module being edited, or null for a new page.</param>
        public frmStandbyT4Page(Module page)
        {
            Text = "Standby Page";
            Icon = Globals.GetAppIcon();
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(360, 320);
            for (int i = 0; i < Standby.StandbyButtonObjects.Count(); i++)
            {
                var obj = Standby.StandbyButtonObjects.ElementAt(i);
                list.Items.Add(new PageViewType { ID = obj.id, Name = obj.category + ": " + obj.name });
            }
            string current = page?.Settings.FirstOrDefault(x => x.ID == 2)?.value;
            list.SelectedItem = list.Items.Cast<PageViewType>().FirstOrDefault(x => x.ID.ToString() == current);
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => { if (ViewType != null) DialogResult = DialogResult.OK; };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    /// <summary>The same page choice for a standby page under a touch screen controller.</summary>
    public class frmBRANELOR_TSCPage : frmStandbyT4Page
    {
        public frmBRANELOR_TSCPage(Module page) : base(page)
        {
            Text = "Touch Screen Controller Page";
        }
    }
}
