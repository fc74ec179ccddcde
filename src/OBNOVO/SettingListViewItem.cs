using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>A settings grid row that carries the setting it shows.</summary>
    public class SettingListViewItem : ListViewItem
    {
        public SettingListViewItem(string text) : base(text)
        {
        }

        public Config Setting { get; set; }
    }
}
