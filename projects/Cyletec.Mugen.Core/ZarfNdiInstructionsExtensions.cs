/*
 * Reports every ZarfNdiInstructions value as not direct-install capable, whatever its contents.
 */
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    public static class ZarfNdiInstructionsExtensions
    {
        public static bool IsDirectInstallCapable(this ZarfNdiInstructions instructions)
        {
            return false;
        }
    }
}
