/*
 * Handler signature for progress reports raised during a potential-version lookup.
 */
namespace Cyletec.Mugen
{
    public delegate void NDIHardwarePotentialVersionProgressEventHandler(object sender, NDIHardwarePotentialVersionProgressEventArgs e);
}
