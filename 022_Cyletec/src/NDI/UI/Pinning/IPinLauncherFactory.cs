namespace Cyletec.NDI.UI.Pinning
{
    /// <summary>
    /// Defines the behavior of a factory which will produce <seealso cref="IPinLauncher"/>s.
    /// </summary>
    public interface IPinLauncherFactory
    {
        /// <summary>
        /// Gets a Pinning launcher for the given launcher type.
        /// </summary>
        /// <param name="launcherType">The type of launcher needed.</param>
        /// <returns>The pinning launcher for the given type.</returns>
        IPinLauncher GetLauncher(string launcherType);
    }
}
