/*
 * Parses an input string into a value of type T.
 */
namespace Cyletec.NDI.Utilities.SemVer
{
    public interface IParser<T>
    {
        T Parse(string input);
    }
}
