using System.IO;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Members callers look for on Utils whose bodies live on another class.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>Deletes a directory tree; false when it could not be deleted.</summary>
        public static bool SafeDirectoryDelete(string path) => FileSystemUtils.SafeDirectoryDelete(path);

        /// <summary>
        /// The NDI application data folder (as <see cref="NDIApplicationDataFolder"/>) under the
        /// given special folders.
        /// </summary>
        public static string GetApplicationDataFolder(this ISpecialFolders specialFolders)
        {
            return Path.Combine(specialFolders.LocalApplicationData, COMPANY_NAME, "NDI");
        }
    }
}
