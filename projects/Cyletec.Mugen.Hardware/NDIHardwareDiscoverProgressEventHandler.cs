/*
 * Handler signature for progress reports raised while hardware discovery runs.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwareDiscoverProgressEventHandler(object sender, NDIHardwareDiscoverProgressEventArgs e);
}
