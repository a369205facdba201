namespace Cyletec.Mugen
{
    /// <summary>
    /// Selects whether a plugin runs for the command line or the wizard UI.
    /// </summary>
    public enum PluginMode
    {
        CmdLineEnabled,
        UIEnabled,
        // Names other files use for the wizard UI mode.
        Flash = UIEnabled,
        Update = UIEnabled,
        Graphical = UIEnabled,
        STANDARD_MODE = UIEnabled,
        UnitInitialize = UIEnabled,
        Service = UIEnabled
    }
}
