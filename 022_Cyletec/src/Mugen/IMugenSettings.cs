using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Handler for the event raised when a setting has changed
    /// </summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">the event arguments</param>
    public delegate void ChangedSettingEventHandler(object sender, ChangedSettingEventArgs e);

    /// <summary>
    /// Handler for the event raised when a setting is about to change
    /// </summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">the event arguments</param>
    public delegate void ChangingSettingEventHandler(object sender, ChangingSettingEventArgs e);

    /// <summary>
    /// Interface for the settings of the application
    /// </summary>
    public interface IMugenSettings
    {
        /// <summary>
        /// Gets the settings that are persisted
        /// </summary>
        Dictionary<string, string> PersistentSettings { get; }

        /// <summary>
        /// Requests a change of a setting
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <param name="settingValue">new value of the setting</param>
        /// <returns>true if the change is allowed</returns>
        bool RequestSettingChange(string settingName, string settingValue);

        /// <summary>
        /// Notifies that a setting has changed
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <param name="settingValue">value of the setting</param>
        void NotifySettingChanged(string settingName, string settingValue);

        /// <summary>
        /// Notifies that an application wide setting has changed
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <param name="settingValue">value of the setting</param>
        void NotifyApplicationWideSettingChanged(string settingName, string settingValue);

        /// <summary>
        /// Removes a setting
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        void RemoveSetting(string settingName);

        /// <summary>
        /// Adds or updates a setting
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <param name="settingValue">value of the setting</param>
        void AddOrUpdateSetting(string settingName, string settingValue);

        /// <summary>
        /// Determines whether a setting exists
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <returns>true if the setting exists</returns>
        bool ContainsSetting(string settingName);

        /// <summary>
        /// Gets the value of a setting
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <returns>value of the setting</returns>
        string GetSettingValue(string settingName);

        /// <summary>
        /// Event that occurs when a setting is about to change
        /// </summary>
        event ChangingSettingEventHandler SettingChanging;

        /// <summary>
        /// Event that occurs when a setting has changed
        /// </summary>
        event ChangedSettingEventHandler SettingChanged;

        /// <summary>
        /// Event that occurs when an application wide setting has changed
        /// </summary>
        event ChangedSettingEventHandler ApplicationWideSettingChanged;
    }
}
