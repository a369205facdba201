/*
 * Handler signature for notice that a hardware discovery run has completed.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwareDiscoverCompletedEventHandler(object sender, NDIHardwareDiscoverCompletedEventArgs e);
}
