namespace Cyletec.Mugen
{
    /// <summary>
    /// Selects whether a plugin runs for the command line or the wizard UI.
    /// </summary>
    public enum PluginMode
    {
        CmdLineEnabled,
        UIEnabled
    }
}
