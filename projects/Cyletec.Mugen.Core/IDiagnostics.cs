/*
 * Supplies a component's diagnostic information as one string.
 */
namespace Cyletec.Mugen
{
    public interface IDiagnostics
    {
        string GetDiagnosticInformation();
    }
}
