/*
 * A tile with header text and a settable position index.
 */
namespace Cyletec.Mugen
{
    public interface IModuleTile
    {
        string Header { get; }
        int Index { get; set; }
    }
}
