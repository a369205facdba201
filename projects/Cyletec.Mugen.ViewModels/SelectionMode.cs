/*
 * Selection kinds. Unknown is listed first, so it is the default value, 0.
 */
namespace Cyletec.Mugen
{
    public enum SelectionMode
    {
        Unknown,
        SDK,
        AddOn,
        Toolset
    }
}
