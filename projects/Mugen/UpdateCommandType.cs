namespace Cyletec.Mugen
{
    /// <summary>
    /// What one command of a self-update (.upd) file does (UpdateCommand.CommandType, run by App).
    /// Remove deletes a file or directory and fails the update if it cannot; TryRemove tolerates
    /// that; Replace copies the new file or directory over the installed one; Restart, as the last
    /// command, relaunches the program.
    /// </summary>
    public enum UpdateCommandType
    {
        Remove,
        TryRemove,
        Replace,
        Restart
    }
}
