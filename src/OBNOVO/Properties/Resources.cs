using System.Drawing;

namespace OBNOVO.Properties
{
    /// <summary>Images the forms use. No image files ship, so each is a blank placeholder.</summary>
    internal static class Resources
    {
        internal static Bitmap icons8_add_note_24 => new Bitmap(24, 24);
    }
}
