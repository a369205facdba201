using System;

namespace Cyletec.Zarf
{
    /// <summary>
    /// DoThoroughValidationAndValidateFileSignature combines bits 4 and 5; SkipDeployBin has its own bit,
    /// so HasFlag tells them apart.
    /// </summary>
    [Flags]
    public enum LoadFlags
    {
        None = 0,
        // 012 LocalManifestGenerator: load without validation or extraction (nothing tests this bit, so it loads as None does).
        MetadataOnly = 1 << 0,
        DoThoroughValidation = 1 << 4,
        ValidateFileSignature = 1 << 5,
        SkipDeployBin = 1 << 7,
        DoThoroughValidationAndValidateFileSignature = 1 << 4 | 1 << 5,
        IgnoreFileExtension = 1 << 6,
        /// <summary>
        /// Gaps between bit positions leave room for new flags without renumbering.
        /// </summary>
        ExtractZarfsFromMegazarf = 1 << 12,
        LoadZarfPrivateMetas = 1 << 15
    }
}
