namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for the ViewModelDialog
    /// </summary>
    public interface IViewModelDialog : IViewModel
    {
        /// <summary>
        /// Gets or sets View holding the dialog (Used for gaining access to the Window for event handling, for instance
        /// </summary>
        IView DialogView { get; set; }

        /// <summary>
        /// Gets the type of view that should be created to wrap this control
        /// </summary>
        string ViewTypeName { get; }
    }
}
