using Cyletec.NDI.AccountManagerInterfaces;
using Cyletec.NDI.AppStateCheckpoints;
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class MugenSettings : IMugenSettings
    {
        #region Constructors
        /// <summary>
        /// Constructs a new settings list.
        /// </summary>
        /// <param name="settings">The list of preloaded user configuration settings.
        /// Cannot be null (can be emply). Setting name is the key, setting value is the value.</param>
        public MugenSettings(Dictionary<string, string> settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            PersistentSettings = settings;
        }
        #endregion
        #region Properties 
        /// <summary>
        /// Settings that should be persisted when application closes.
        /// Settings can only be added to this dictionary using the AddSetting function.
        /// </summary>
        public Dictionary<string, string> PersistentSettings { get; private set; }

        #endregion

        #region Events

        ///<summary>
        ///This is fired when a setting value is about to be changed. 
        /// Set (e.Handled = false) in the event arguments to veto 
        /// any further putting of the incoming setting value
        ///</summary>
        public event ChangingSettingEventHandler SettingChanging;

        /// <summary>
        /// This is fired after a setting has been successfully changed.
        /// </summary>
        public event ChangedSettingEventHandler SettingChanged;
        #endregion

        #region Public Methods

        /// <summary>
        /// Attempt to change the setting tied to the provided setting name to the provided setting value. 
        /// </summary>
        /// <param name="settingName">The setting name to be changed</param>
        /// <param name="settingValue">The setting value to change the setting to</param>
        /// <returns>true if the setting was changed, false otherwise.</returns>
        public bool RequestSettingChange(string settingName, string settingValue)
        {
            // With no subscribers the change is always allowed; otherwise the last value of
            // AbortChange after every handler has run decides.
            if (SettingChanging == null)
            {
                return true;
            }

            ChangingSettingEventArgs changeArgs = new ChangingSettingEventArgs(settingName, settingValue);

            if (SettingChanging != null)
            {
                SettingChanging(this, changeArgs);
            }

            return !changeArgs.AbortChange;
        }

        /// <summary>
        /// This will fire an event to alert a setting change. Use this after you are successful changing 
        /// your setting. 
        /// </summary>
        /// <param name="settingName">The setting name that was changed</param>
        /// <param name="settingValue">The setting value that was changed to</param>
        public void NotifySettingChanged(string settingName, string settingValue)
        {
            if (SettingChanged != null)
            {
                SettingChanged(this, new ChangedSettingEventArgs(settingName, settingValue));
            }
        }

        /// <summary>
        /// Fires an event that is only handled by controls that are application-wide, 
        /// such as the application title bar / header. 
        /// </summary>
        /// <remarks>use sparingly</remarks>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        public void NotifyApplicationWideSettingChanged(string settingName, string settingValue)
        {
            if (ApplicationWideSettingChanged != null)
            {
                ApplicationWideSettingChanged(this, new ChangedSettingEventArgs(settingName, settingValue));
            }
        }

        public event ChangedSettingEventHandler ApplicationWideSettingChanged;

        public void RemoveSetting(string settingName)
        {
            lock(syncLock)
            {
                if (PersistentSettings.ContainsKey(settingName))
                {
                    PersistentSettings.Remove(settingName);
                }
            }
        }

        public void AddOrUpdateSetting(string settingName, string settingValue)
        {
            // The key is removed and then added again. SettingChanged fires inside the lock, so
            // handlers run while it is held.
            lock (syncLock)
            {
                if (PersistentSettings.ContainsKey(settingName))
                {
                    PersistentSettings.Remove(settingName);
                }
                PersistentSettings.Add(settingName, settingValue);
                NotifySettingChanged(settingName, settingValue);
            }
        }

        public bool ContainsSetting(string settingName)
        {
            lock (syncLock)
            {
                return PersistentSettings.ContainsKey(settingName);
            }
        }

        public string GetSettingValue(string settingName)
        {
            lock(syncLock)
            {
                // The lock can be entered again by the same thread, so this nested ContainsSetting
                // call does not deadlock. A missing name throws instead of returning null.
                if(!ContainsSetting(settingName))
                {
                    throw new System.InvalidOperationException("settingName");
                }
                return PersistentSettings[settingName];
            }
        }
        #endregion

        object syncLock = new object();
    }
}
