using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>A combo box editor that carries the setting it edits.</summary>
    public class SettingComboBox : ComboBox
    {
        public Config Setting { get; set; }
    }
}
