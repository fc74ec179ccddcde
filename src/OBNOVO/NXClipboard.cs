using System.Windows.Forms;

namespace OBNOVO
{
    /// <summary>Reads the text a copy put on the clipboard (modules are copied as JSON).</summary>
    public static class NXClipboard
    {
        public static string GetClipboardData() => Clipboard.ContainsText() ? Clipboard.GetText() : "";
    }
}
