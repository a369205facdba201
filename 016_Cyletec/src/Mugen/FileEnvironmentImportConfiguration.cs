/*
 * Holds settings for importing an environment from a file. The user supplies only the file name.
 * The import class copies it and adds creator, SDK ids, manifest, location, name, override,
 * binaries and release file fields, which stay null or false until set.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class UserDefinedEnviromentImportConfiguration
    {
        public string Filename { get; set; }
    }

    public class FileEnvironmentImportConfiguration : UserDefinedEnviromentImportConfiguration
    {
        public FileEnvironmentImportConfiguration(UserDefinedEnviromentImportConfiguration userData)
        {
            // Only Filename is carried over from the user data.
            this.Filename = userData.Filename;
        }

        public string CreatedBy { get; set; }
        public IList<Guid> SdkIds { get; set; }
        public string SerializedManifest { get; set; }

        public string EnvironmentLocation { get; set; }
        public string EnvironmentName { get; set; }

        public bool AllowNameOverride { get; set; }
        public bool AllowLocationOverride { get; set; }

        public string Description { get; set; }
        public IList<string> ReleaseFilenames { get; set; }

        public IManifest Manifest { get; set; }
        public bool BinariesIncluded { get; set; }

        public string CacheLocation { get; set; }
    }
}
