namespace Cyletec.Mugen
{
    /// <summary>
    /// Tells whether a naming problem lies in the name, the root, or nowhere.
    /// </summary>
    public enum InstallationNamingErrorType
    {
        None,
        Name,
        Root,
        // Names other files use for the same results.
        Good = None,
        Success = None,
        GameTitleAlreadyExists = Name,
        NamingError = Name,
        EnvironmentName = Name,
        EnvironmentNaming = Name
    }
}
