/*
 * Lists the recorded environments that already hold the installed release of the given release's
 * family, matched by Id, so a compatibility upgrade would fail there.
 */
using Cyletec.Mugen.ui;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen.ui.converters
{
    internal class EnvironmentFilter
    {
        /// <summary>
        /// A null family or a null installed release fails the test for every environment, and null
        /// entries in InstalledReleases are skipped, so the result can be an empty list.
        /// </summary>
        public static List<IEnvironmentInfo> GetEnvironmentsWhereUpgradeWillFail(IRelease release)
        {
            // The cast requires the concrete Release type; any other IRelease throws
            // InvalidCastException.
            return ((Release)release).Context.Environments
                .Where(environment => environment.InstalledReleases != null && environment.InstalledReleases.Any(r =>
                    r != null
                    && release.Family != null
                    && release.Family.ReleaseInstalled != null
                    && r.Id.Equals(release.Family.ReleaseInstalled.Id)))
                .Where(e => e.IsRecorded).ToList();
        }
    }
}
