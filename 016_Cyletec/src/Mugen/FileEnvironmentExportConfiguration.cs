/*
 * Holds settings for exporting an environment to a file. The user-facing class holds the user's
 * choices: binaries are included and revert-on-error is on by default, and both overrides are off.
 * The export class copies those choices and adds manifest, serialized manifest and release file
 * name properties, which its constructor leaves unset.
 */
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class UserDefinedEnvironmentExportConfiguration
    {
        public UserDefinedEnvironmentExportConfiguration()
        {
            IncludeBinaries = true;
            RevertInstallationOnError = true;
            AllowNameOverride = false;
            AllowLocationOverride = false;
        }

        public bool AllowNameOverride { get; set; }
        public bool AllowLocationOverride { get; set; }

        public string CreatedBy { get; set; }

        public string Description { get; set; }
        public string Filename { get; set; }

        public string CacheLocation { get; set; }
        public IEnvironmentInfo EnvironmentInformation { get; set; }

        public bool RevertInstallationOnError { get; set; }
        public bool IncludeBinaries { get; set; }

        public string LocaleOverride { get; set; }
    }

    public class FileEnvironmentExportConfiguration : UserDefinedEnvironmentExportConfiguration
    {
        public FileEnvironmentExportConfiguration(UserDefinedEnvironmentExportConfiguration userData)
        {
            // This runs after the base constructor, so the copied user values replace the
            // defaults. userData must not be null.
            this.SetBase(userData);
        }

        /// <summary>
        /// Copies every user setting, including LocaleOverride, into the export configuration.
        /// </summary>
        private void SetBase(UserDefinedEnvironmentExportConfiguration userData)
        {
            this.AllowLocationOverride = userData.AllowLocationOverride;
            this.AllowNameOverride = userData.AllowNameOverride;
            this.CreatedBy = userData.CreatedBy;
            this.Description = userData.Description;
            this.Filename = userData.Filename;
            this.CacheLocation = userData.CacheLocation;
            this.EnvironmentInformation = userData.EnvironmentInformation;
            this.RevertInstallationOnError = userData.RevertInstallationOnError;
            this.IncludeBinaries = userData.IncludeBinaries;
            this.LocaleOverride = userData.LocaleOverride;
        }

        /// <summary>
        /// Manifest, SerializedManifest and ReleaseFilenames are not set by the constructor and
        /// stay null until assigned.
        /// </summary>
        public IManifest Manifest { get; set; }
        public string SerializedManifest { get; set; }

        public IList<string> ReleaseFilenames { get; set; }
    }
}
