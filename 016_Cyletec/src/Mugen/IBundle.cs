namespace Cyletec.Mugen
{
    /// <summary>
    /// An interface for a group of packages.
    /// </summary>
    public interface IBundle : IPackageGroup
    {
        /// <summary>
        /// Gets a value indicating whether or not the bundle is valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the bundle has conflicts.
        /// </summary>
        bool HasConflicts { get; set; }
    }
}
