namespace Cyletec.Mugen
{
    /// <summary>A view-model shown as a dialog.</summary>
    public interface IViewModelDialog : IViewModel
    {
        /// <summary>
        /// The view that hosts this dialog.
        /// </summary>
        IView DialogView { get; set; }

        string ViewTypeName { get; }
    }
}
