/*
 * A plain data holder linking a family to both a bundle release and an installation release.
 */
namespace Cyletec.Mugen.Extensions
{
    public class BundleReleaseState
    {
        #region Properties
        public IFamily Family { get; set; }
        public IRelease BundleRelease { get; set; }
        public IRelease InstallationRelease { get; set; }
        #endregion
    }
}
