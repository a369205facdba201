namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for error handling user
    /// </summary>
    public interface IErrorHelpersUser
    {
        /// <summary>
        /// Gets or sets error message
        /// </summary>
        string ErrorMessage { get; set; }

        /// <summary>
        /// clears error message
        /// </summary>
        void ClearErrorMessage();
    }
}
