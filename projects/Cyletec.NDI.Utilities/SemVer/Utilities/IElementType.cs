/*
 * An element type that can test whether a given element of type T matches it.
 */
namespace Cyletec.NDI.Utilities.SemVer.Utilities
{
    public interface IElementType<T> : IElementType
    {
        bool IsMatchedBy(T element);
    }
}
