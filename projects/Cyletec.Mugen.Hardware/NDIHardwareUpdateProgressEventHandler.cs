/*
 * Handler signature for progress reports raised while a device updates.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwareUpdateProgressEventHandler(object sender, NDIHardwareUpdateProgressEventArgs e);
}
