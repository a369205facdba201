/*
 * Tests whether a Version satisfies the expression, with or without comparison options.
 */
namespace Cyletec.NDI.Utilities.SemVer.Expressions
{
    public interface IExpression
    {
        bool Interpret(Version version);

        bool Interpret(Version version, VersionCompareOptions options);
    }
}
