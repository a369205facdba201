using System.Configuration;

namespace Cyletec.Mugen.Properties
{
    /// <summary>
    /// The desktop program's per-user settings file (App upgrades it at start). The program keeps
    /// its own settings in IMugenSettings; this file only carries the upgrade marker.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>True until the settings of an earlier version have been carried over.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this[nameof(UpgradeRequired)]; }
            set { this[nameof(UpgradeRequired)] = value; }
        }
    }

    public static class SettingsExtensions
    {
        /// <summary>
        /// Carries the user settings of the previously installed version over to this one, once per
        /// version (a new version starts with UpgradeRequired at its default, true).
        /// </summary>
        public static void UpgradeSettings()
        {
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }
        }
    }
}
