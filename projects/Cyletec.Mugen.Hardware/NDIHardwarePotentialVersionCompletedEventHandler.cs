/*
 * Handler signature for notice that a potential-version lookup has completed.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwarePotentialVersionCompletedEventHandler(object sender, NDIHardwarePotentialVersionCompletedEventArgs e);
}
