namespace Cyletec.Mugen
{
    /// <summary>
    /// A service that controls the mouse cursor.
    /// </summary>
    public interface IMouseService
    {
        /// <summary>
        /// Shows the wait cursor.
        /// </summary>
        void SetWaitCursor();

        /// <summary>
        /// Restores the normal cursor.
        /// </summary>
        void ClearCursor();
    }
}
