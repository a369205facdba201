/*
 * An exception whose message lists each given family's name and installed version, one per
 * CRLF-separated line, in a localized error template. The same enumerable passed in stays
 * available through IncompatibleFamilies.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public class CompatibilityException : MugenException
    {
        public CompatibilityException(params IFamily[] families)
            : this(families as IEnumerable<IFamily>)
        {
        }
        public CompatibilityException(IEnumerable<IFamily> families)
            : base(string.Format(Localization.Errors_IncompatibleReleasesAlreadyInstalledOnUpdate, string.Join("\r\n", families.Select(f => $"{f.Name} {f.VersionInstalled}"))))
        {
            IncompatibleFamilies = families;
        }

        public IEnumerable<IFamily> IncompatibleFamilies
        {
            get;
            private set;
        }
    }
}
