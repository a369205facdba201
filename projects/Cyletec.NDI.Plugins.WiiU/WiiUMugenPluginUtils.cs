/*
 * Reads a mapped .config file and returns the key/value pairs of its
 * wiiUMenuChangerDefaultSettings section as a dictionary. The file must exist, and entries with an
 * empty key or an empty value are dropped.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

/// <summary>
/// This file is for a set of utility functions dedicated specifically for the production the static plugin .DLL
/// </summary>
namespace Cyletec.Mugen
{
    public static class WiiUMugenPluginUtils
    {
        public static Dictionary<string, string> ReadWiiUMenuChangerConfiguration(string ConfigurationFilename)
        {
            if (!File.Exists(ConfigurationFilename))
            {
                // A missing file fails here, before any configuration is opened, and the exception
                // message is only the parameter name.
                throw new ArgumentException(nameof(ConfigurationFilename));
            }

            Dictionary<string, string> outSettings = new Dictionary<string, string>();
            var exeConfigFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = ConfigurationFilename
            };
            var config = ConfigurationManager.OpenMappedExeConfiguration(exeConfigFileMap, ConfigurationUserLevel.None);
            if (config != null)
            {
                // If the section is absent or is not an appSettings-style section, the pattern
                // match fails and an empty dictionary is returned.
                if (config.GetSection("wiiUMenuChangerDefaultSettings") is AppSettingsSection wiiuMenuChangerDefaultSettings)
                {
                    foreach (string setting in wiiuMenuChangerDefaultSettings.Settings.AllKeys)
                    {
                        string data = wiiuMenuChangerDefaultSettings.Settings[setting].Value;
                        if (!string.IsNullOrEmpty(setting) && !string.IsNullOrEmpty(data))
                        {
                            outSettings[setting] = data;
                        }
                    }
                }
            }

            return outSettings;
        }
    }
}
