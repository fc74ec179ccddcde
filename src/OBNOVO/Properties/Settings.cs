using System.Configuration;
using System.Drawing;

namespace OBNOVO.Properties
{
    /// <summary>The main window's size, position and state, kept per user between runs.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Maximised { get => (bool)this[nameof(Maximised)]; set => this[nameof(Maximised)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Minimised { get => (bool)this[nameof(Minimised)]; set => this[nameof(Minimised)] = value; }

        [UserScopedSetting, DefaultSettingValue("1008, 623")]
        public Size Size { get => (Size)this[nameof(Size)]; set => this[nameof(Size)] = value; }

        [UserScopedSetting, DefaultSettingValue("0, 0")]
        public Point Location { get => (Point)this[nameof(Location)]; set => this[nameof(Location)] = value; }
    }
}
