/*
 * Extends the setting event data with AbortChange, a flag a handler can set to ask that the
 * pending change be dropped.
 */
namespace Cyletec.Mugen
{
    public class ChangingSettingEventArgs : ChangedSettingEventArgs
    {
        public bool AbortChange
        {
            get;
            set;
        }

        public ChangingSettingEventArgs(string settingName, string settingValue)
            : base(settingName, settingValue)
        {
        }
    }
}
