using Cyletec.NDI.AppStateCheckpoints;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Args to signal that a setting has been changed.
    /// </summary>
    public class ChangedSettingEventArgs : EventArgs
    {
        ///<summary>
        ///Name of the setting being changed.
        ///</summary>
        public string SettingName { get; set; }
        ///<summary>
        ///Value of the setting being changed.
        ///</summary>
        public string SettingValue { get; set; }
        ///<summary>
        ///Constructor
        ///</summary>
        ///<param name="settingName">The name of the setting that is being changed.</param>
        ///<param name="settingValue">The value of the setting that is being changed.</param>
        public ChangedSettingEventArgs(string settingName, string settingValue)
        {
            // The arguments are stored as they are, with no null checks.
            SettingName = settingName;
            SettingValue = settingValue;
        }
    }
}
