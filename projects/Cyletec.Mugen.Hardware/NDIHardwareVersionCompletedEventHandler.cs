/*
 * Handler signature for notice that a version lookup has completed.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwareVersionCompletedEventHandler(object sender, NDIHardwareVersionCompletedEventArgs e);
}
