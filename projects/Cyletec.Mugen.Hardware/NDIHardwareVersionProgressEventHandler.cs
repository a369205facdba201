/*
 * Handler signature for progress reports raised during a version lookup.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwareVersionProgressEventHandler(object sender, NDIHardwareVersionProgressEventArgs e);
}
