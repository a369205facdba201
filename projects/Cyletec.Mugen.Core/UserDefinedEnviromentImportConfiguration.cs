namespace Cyletec.Mugen
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds only the file the user picked. The rest is filled in on
    /// FileEnvironmentImportConfiguration.
    /// </summary>
    public class UserDefinedEnviromentImportConfiguration
    {
        /// <summary>
        /// File Name of User Selected Import
        /// </summary>             
        public string Filename { get; set; }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Compatibility requirement with legacy")]
    public class FileEnvironmentImportConfiguration : UserDefinedEnviromentImportConfiguration
    {
        /// <summary>
        /// Person who created this specific archive
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="userData"></param>
        public FileEnvironmentImportConfiguration(UserDefinedEnviromentImportConfiguration userData)
        {
            // Only Filename is copied. Every other property keeps its default (null text and
            // lists, false flags) until the caller sets it. Unlike the export side, nothing is set
            // to true by default here.
            this.Filename = userData.Filename;
        }

        /// <summary>
        /// SDK Id
        /// </summary>
        public IList<System.Guid> SdkIds { get; set; }

        /// <summary>
        /// Serialized Manifest
        /// </summary>
        public string SerializedManifest { get; set; }

        /// <summary>
        /// Root folder of the decompressed environment
        /// </summary>
        public string EnvironmentLocation { get; set; }

        /// <summary>
        /// New name for the Environment
        /// </summary>
        public string EnvironmentName { get; set; }

        /// <summary>
        /// Allow Name Override
        /// </summary>
        public bool AllowNameOverride { get; set; }

        /// <summary>
        ///  Allow Location Override
        /// </summary>
        public bool AllowLocationOverride { get; set; }

        /// <summary>
        /// Description from Load Archive
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Release files inside of the archive
        /// </summary>
        public IList<string> ReleaseFilenames { get; set; }
        
        /// <summary>
        /// Manifest
        /// </summary>
        public IManifest Manifest { get; set; }

        /// <summary>
        /// Are binaries included?
        /// </summary>
        public bool BinariesIncluded { get; set; }

        /// <summary>
        /// Cache location
        /// </summary>
        public string CacheLocation { get; set; }
    }
}
