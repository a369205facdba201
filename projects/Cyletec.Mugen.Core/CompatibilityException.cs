/*
 * Exception for families whose installed versions conflict with an update. The localized message
 * lists one "Name VersionInstalled" entry per line, joined with CRLF, and IncompatibleFamilies
 * holds the sequence passed in.
 */
namespace Cyletec.Mugen
{
    using System.Collections.Generic;
    using System.Linq;

    public class CompatibilityException : MugenException
    {
        public CompatibilityException(params IFamily[] families)
            : this((IEnumerable<IFamily>)families)
        {
        }

        public CompatibilityException(IEnumerable<IFamily> families)
            : base(string.Format(Localization.Errors_IncompatibleReleasesAlreadyInstalledOnUpdate, string.Join("\r\n", families.Select(f => $"{f.Name} " + f.VersionInstalled))))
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
