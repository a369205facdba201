namespace Cyletec.Mugen
{
    /// <summary>
    /// Mode of the environment import/export operation
    /// </summary>
    public enum MegazarfMode
    {
        /// <summary>
        /// Zero is the default for an unset field of this type, so "no operation" is what a new
        /// instance holds.
        /// </summary>
        None = 0,
        Import = 1,
        ExportFromExistingEnvironment = 2,
        ExportFromSelection = 3,
    }
}
