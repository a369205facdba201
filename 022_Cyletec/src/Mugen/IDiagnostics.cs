namespace Cyletec.Mugen
{
    /// <summary>
    /// Intrerface for diagnostics data
    /// </summary>
    public interface IDiagnostics
    {
        /// <summary>
        /// Gets diagnostics data
        /// </summary>
        /// <returns>Diagnostics data</returns>
        string GetDiagnosticInformation();
    }
}
