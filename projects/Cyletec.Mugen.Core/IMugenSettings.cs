using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Handler for a setting that has already changed.
    /// </summary>
    public delegate void ChangedSettingEventHandler(object sender, ChangedSettingEventArgs e);
    /// <summary>
    /// Handler for a setting that is about to change.
    /// </summary>
    public delegate void ChangingSettingEventHandler(object sender, ChangingSettingEventArgs e);

    /// <summary>
    /// Settings stored as string pairs in two collections, an old settings collection and the newer
    /// PersistentSettings.
    /// </summary>
    public interface IMugenSettings
    {
        /// <summary>Settings related to Megazarf application (IE MPCL server, local cache server, network proxy)</summary>
        Dictionary<string, string> PersistentSettings { get; }

        /// <summary>
        /// Raises SettingChanged for a single setting.
        /// </summary>
        void NotifySettingChanged(string settingName, string settingValue);
        /// <summary>
        /// Raises ApplicationWideSettingChanged, the event for settings that apply across the
        /// application.
        /// </summary>
        void NotifyApplicationWideSettingChanged(string settingName, string settingValue);

        /// <summary>
        /// Removes a user setting from the old settings collection and new PersistentSettings dictionary
        /// </summary>
        void RemoveSetting(string settingName);

        /// <summary>
        /// Adds the value to a user setting to old settings collection and new PersistentSettings dictionary
        /// </summary>
        void AddOrUpdateSetting(string settingName, string settingValue);

        /// <summary>
        /// Determines wether the setting is available in the new PersistentSettings collection
        /// </summary>
        bool ContainsSetting(string settingName);

        /// <summary>
        /// Gets the value of a user setting from new PersistentSettings dictionary
        /// </summary>
        string GetSettingValue(string settingName);

        event ChangedSettingEventHandler SettingChanged;
        event ChangedSettingEventHandler ApplicationWideSettingChanged;
    }
}
