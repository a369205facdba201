/*
 * Holds five space estimates for a package operation: cache, environment, minimal user temp, and
 * minimal and maximum environment temp space. The constructor sets each value once, and after that
 * they can only be read. As unsigned longs they can never be negative, and a default instance has
 * all five set to zero.
 */
using Cyletec.Mugen;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A struct representing the estimated space required to complete a Package Operation
    /// </summary>
    public struct InstallationSpaceRequirements
    {

        public ulong CacheSpace { get; private set; }
        public ulong EnvironmentSpace { get; private set; }
        public ulong MinimalUserTempSpace { get; private set; }
        public ulong MinimalEnvironmentTempSpace { get; private set; }
        public ulong MaximumEnvironmentTempSpace { get; private set; }

        public InstallationSpaceRequirements(
                ulong cache,
                ulong environment,
                ulong minUserTemp,
                ulong minEnvironmentTemp,
                ulong maxEnvironmentTemp)
        {
            CacheSpace = cache;
            EnvironmentSpace = environment;
            MinimalUserTempSpace = minUserTemp;
            MinimalEnvironmentTempSpace = minEnvironmentTemp;
            MaximumEnvironmentTempSpace = maxEnvironmentTemp;
        }

    }
}
