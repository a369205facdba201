using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Cyletec.Mugen
{
    public class ConfigurationService : IConfigurationService
    {
        //--------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        /// Ctor to set which config file we're using. 
        /// </summary>
        /// <param name="globalAppConfigFile"></param>
        public ConfigurationService(string globalAppConfigFile)
        {
            // A null or empty path also fails this check and throws.
            if (!System.IO.File.Exists(globalAppConfigFile))
                throw new ArgumentException("globalAppConfigFile");

            GlobalAppConfigFile = globalAppConfigFile;
        }

        #endregion

        //--------------------------------------------------------------------------------------------
        #region Properties

        public string GlobalAppConfigFile { get; private set; }

        #endregion

        //--------------------------------------------------------------------------------------------
        #region Public Methods

        /// <summary>
        /// Retrieve a section from a a given ConfigSection index in the given config file. 
        /// If the section isn't found, return an empty dictionary. 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetConfigurationSection(string sectionName)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            // Open the global configuration file and retrieve the section
            // called sectionName.
            System.Configuration.Configuration exeConfiguration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = GlobalAppConfigFile }, System.Configuration.ConfigurationUserLevel.None);

            // A missing or non-appSettings section gives an empty dictionary instead of an error.
            if (exeConfiguration == null)
                return results;

            if (!(exeConfiguration.GetSection(sectionName) is System.Configuration.AppSettingsSection appElements))
                return results;

            foreach (string key in appElements.Settings.AllKeys)
            {
                string value = appElements.Settings[key].Value;

                // Entries with an empty key or value are dropped, so callers cannot tell an empty
                // value from a missing one.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                    continue;

                results[key] = value;
            }

            return results;
        }

        #endregion
    }
}
