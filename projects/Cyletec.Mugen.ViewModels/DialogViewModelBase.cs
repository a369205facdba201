/*
 * Base for dialog view models that holds the dialog's view and a cancel flag; derived classes must
 * override ViewTypeName.
 */
namespace Cyletec.Mugen
{
    public abstract class DialogViewModelBase : ViewModelBase, IViewModelDialog, IViewModel
    {
        public IView DialogView { get; set; }
        public bool CancelledByUser { get; set; }

        public virtual string ViewTypeName
        {
            // Reading this without an override throws, which surfaces a derived class that forgot
            // to supply its name.
            get { throw new System.ApplicationException("ViewTypeName not overriden by derived class.");}
        }
    }
}
