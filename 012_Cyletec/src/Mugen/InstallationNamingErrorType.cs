namespace Cyletec.Mugen
{
    /// <summary>
    /// Tells whether a naming problem lies in the name, the root, or nowhere.
    /// </summary>
    public enum InstallationNamingErrorType
    {
        None,
        Name,
        Root
    }
}
