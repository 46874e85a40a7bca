using System.Configuration;

namespace BELDERIX.IN.SoftwareManager.UI.Properties
{
    /// <summary>
    /// The user's window size, position and view styles, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The Synchronized wrapper lets the window and the view models read and write these values
        /// from more than one thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// User-scoped values are kept per user, and the default applies until Save has stored a
        /// value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double Top
        {
            get => (double)this[nameof(Top)];
            set => this[nameof(Top)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double Left
        {
            get => (double)this[nameof(Left)];
            set => this[nameof(Left)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("700")]
        public double Height
        {
            get => (double)this[nameof(Height)];
            set => this[nameof(Height)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1200")]
        public double Width
        {
            get => (double)this[nameof(Width)];
            set => this[nameof(Width)] = value;
        }

        /// <summary>
        /// When Maximized is true, Top, Left, Height and Width still hold the last normal size and
        /// position.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Maximized
        {
            get => (bool)this[nameof(Maximized)];
            set => this[nameof(Maximized)] = value;
        }

        /// <summary>
        /// The views read these strings as they are stored, so the defaults "Grid" and "List" must
        /// match the style names the views expect.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Grid")]
        public string InstalledViewStyle
        {
            get => (string)this[nameof(InstalledViewStyle)];
            set => this[nameof(InstalledViewStyle)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("List")]
        public string AvailableViewStyle
        {
            get => (string)this[nameof(AvailableViewStyle)];
            set => this[nameof(AvailableViewStyle)] = value;
        }
    }
}
