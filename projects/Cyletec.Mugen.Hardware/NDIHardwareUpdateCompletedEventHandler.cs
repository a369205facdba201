/*
 * Handler signature for notice that a device update has completed.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwareUpdateCompletedEventHandler(object sender, NDIHardwareUpdateCompletedEventArgs e);
}
