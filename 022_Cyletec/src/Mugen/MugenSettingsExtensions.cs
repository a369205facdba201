/*
 * Typed get and set over string-valued settings. Enums are read with Enum.Parse, value types and
 * strings with Convert.ChangeType or ToString, and other classes with JSON. A value written by
 * AddOrUpdateSetting<T> therefore reads back through GetSettingValue<T> of the same type.
 */
using Cyletec.NDI.AppStateCheckpoints;
using Newtonsoft.Json;
using System;


namespace Cyletec.Mugen
{
    public static class MugenSettingsExtensions
    {
        /// <summary>
        /// A missing setting returns defaultValue, but a stored value that fails to parse throws
        /// instead of falling back.
        /// </summary>
        public static T GetSettingValue<T>(this IMugenSettings settings, string settingName, T defaultValue = default)
        {
            if (settings.ContainsSetting(settingName))
            {
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), settings.GetSettingValue(settingName));
                }
                else if (typeof(T).IsValueType || typeof(T) == typeof(string))
                {
                    return (T)Convert.ChangeType(settings.GetSettingValue(settingName), typeof(T));
                }
                else if (typeof(T).IsClass)
                {
                    return JsonConvert.DeserializeObject<T>(settings.GetSettingValue(settingName));
                }
            }
            return defaultValue;
        }

        public static void AddOrUpdateSetting<T>(this IMugenSettings settings, string settingName, T value)
        {
            // String is tested before IsClass so it is stored unquoted rather than as JSON.
            if (typeof(T) == typeof(string))
            {
                settings.AddOrUpdateSetting(settingName, value as string);
            }
            else if (typeof(T).IsClass)
            {
                // Strings are stored as-is; other classes are stored as JSON.
                settings.AddOrUpdateSetting(settingName, JsonConvert.SerializeObject(value));
            }
            else if (typeof(T).IsValueType)
            {
                settings.AddOrUpdateSetting(settingName, value.ToString());
            }
        }
    }
    
}
