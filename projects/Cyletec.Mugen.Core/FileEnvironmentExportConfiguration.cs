namespace Cyletec.Mugen
{
    using System.Collections.Generic;

    /// <summary>
    /// File Environment Export Configuration
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Compatibility requirement with legacy")]
    public class FileEnvironmentExportConfiguration : UserDefinedEnvironmentExportConfiguration
    {
        /// <summary>
        /// Contains a list of Release Objects
        /// </summary> 
        public IManifest Manifest { get; set; }

        /// <summary>
        /// Serialized Manifest
        /// </summary>
        public string SerializedManifest { get; set; }

        /// <summary>
        /// List of files that contain the releases
        /// </summary>
        public IList<string> ReleaseFilenames { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userData"></param>
        public FileEnvironmentExportConfiguration(UserDefinedEnvironmentExportConfiguration userData)
        {
            // Only the user-chosen settings are copied. Manifest, SerializedManifest and
            // ReleaseFilenames stay null until the caller sets them.
            this.SetBase(userData);
        }

        /// <summary>
        /// Set Base
        /// </summary>
        /// <param name="userData"></param>
        private void SetBase(UserDefinedEnvironmentExportConfiguration userData)
        {
            // Copied property by property. A property added to the base class must also be added
            // here, or the export carries its default. EnvironmentInformation is copied by
            // reference, so both objects share one instance.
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
    }
}
