/*
 * Event data naming a setting and its value, both kept as strings; ChangingSettingEventArgs
 * derives from it and adds a cancel flag.
 */
using System;

namespace Cyletec.Mugen
{
    public class ChangedSettingEventArgs : EventArgs
    {
        public string SettingName
        {
            get;
            set;
        }

        public string SettingValue
        {
            get;
            set;
        }

        public ChangedSettingEventArgs(string settingName, string settingValue)
        {
            this.SettingName = settingName;
            this.SettingValue = settingValue;
        }
    }
}
