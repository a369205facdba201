/*
 * Four selection modes; Unknown comes first and is the default value.
 */
using System.Diagnostics.CodeAnalysis;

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
