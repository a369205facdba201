/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace Cyletec.Mugen
{
    /// <summary>
    /// The call passes no data, so handlers get no change details.
    /// </summary>
    public delegate void ColumnDescriptorsChangedHandler();
}
