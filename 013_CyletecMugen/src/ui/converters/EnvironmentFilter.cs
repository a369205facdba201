/*
 * Finds the environments that use the tool set of a given release, for the two
 * compatibility-override converters.
 */
using System.Collections.Generic;
using Cyletec.Mugen.Extensions;
using System.Linq;

namespace Cyletec.Mugen.ui.converters
{
    class EnvironmentFilter
    {
        public static List<IEnvironmentInfo> GetEnvironmentsWhereUpgradeWillFail(IRelease release)
        {
            // The cast needs the concrete Release type, and any other IRelease implementation
            // throws InvalidCastException.
            var environments = ((Release)release).Context.Environments;
            var selectedEnvironments = new List<IEnvironmentInfo>();
            foreach (var env in environments)
            {
                // Environments that are not recorded, or whose InstalledReleases is null, are
                // skipped.
                if (env.IsRecorded)
                {
                    var installedReleases = env.InstalledReleases;
                    if (installedReleases != null)
                    {
                        //Is this environment using the currently selected release's tool set?
                        var toolSetInUse = installedReleases.Any(r => r.Family.Releases.Any(r2 => r2.Id.Equals(release.Id)));
                        // An environment matches when any installed release belongs to a family
                        // holding a release with the same Id, and each environment is added at
                        // most once.
                        if (toolSetInUse)
                            selectedEnvironments.Add(env);
                    }
                }
            }
            return selectedEnvironments;
        }
    }
}
