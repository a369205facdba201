namespace Cyletec.Mugen
{
    /// <summary>
    /// Settings the user chooses for an export. FileEnvironmentExportConfiguration copies every
    /// property from this class, so new properties must be added there too.
    /// </summary>
    public class UserDefinedEnvironmentExportConfiguration
    {       
        /// <summary>
        /// Basic Constructor
        /// </summary>
        public UserDefinedEnvironmentExportConfiguration()
        {
            // By default binaries are included and a failed install is reverted. The end user
            // cannot rename or relocate unless allowed. Text fields and EnvironmentInformation
            // stay null.
            IncludeBinaries = true;
            RevertInstallationOnError = true;
            AllowNameOverride = false;
            AllowLocationOverride = false;
        }

        /// <summary>
        /// Is the end user allowed to change the name?
        /// </summary>
        public bool AllowNameOverride { get; set; }

        /// <summary>
        /// Is the end user allowed to change the location?
        /// </summary>
        public bool AllowLocationOverride { get; set; }

        /// <summary>
        /// Person Who Created Archive
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        ///  Environment Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// File Name of Archive That Will Be Created
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Cache location
        /// </summary>
        public string CacheLocation { get; set; }

        /// <summary>
        /// Environment in question
        /// </summary>
        public IEnvironmentInfo EnvironmentInformation { get; set; }

        /// <summary>
        /// Should a failed install revert the install?
        /// </summary>
        public bool RevertInstallationOnError { get; set; }

        /// <summary>
        /// Include binaries?
        /// </summary>
        public bool IncludeBinaries { get; set; }

        /// <summary>
        /// LocaleOverride for export
        /// </summary>
        public string LocaleOverride { get; set; }
    }
}
