using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// A family named on the command line, optionally with a version: "Family" or
    /// "Family@Version" (the last '@' separates them).
    /// </summary>
    public sealed class FamilyVersionParser
    {
        public FamilyVersionParser(string spec)
        {
            int at = spec.LastIndexOf('@');
            Family = (at < 0 ? spec : spec.Substring(0, at)).Trim();
            Version = at < 0 ? null : spec.Substring(at + 1).Trim();
        }

        public string Family { get; }

        public string Version { get; }

        /// <summary>
        /// Item1: the family of that name (case ignored), or null. Item2: with a version, the
        /// family's release of that version (null when it has none); without one, the family's
        /// latest release for the environment the engine is set to (the installed one when
        /// nothing newer fits).
        /// </summary>
        public Tuple<IFamily, IRelease> FindBestMatch(IEnumerable<IFamily> families, IGlobalAppState gs)
        {
            var family = families.FirstOrDefault(f => string.Equals(f.Name, Family, StringComparison.OrdinalIgnoreCase));
            IRelease release = null;
            if (family != null && !string.IsNullOrEmpty(Version))
            {
                release = family.Releases.FirstOrDefault(r => string.Equals(r.Version, Version, StringComparison.OrdinalIgnoreCase));
            }
            else if (family != null)
            {
                release = family.LatestRelease;
            }
            return Tuple.Create(family, release);
        }
    }
}
