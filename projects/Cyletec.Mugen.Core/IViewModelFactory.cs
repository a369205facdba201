using System;
using Unity.Resolution;
using Prism.Mvvm;
using Cyletec.NDI.UI.Dialogs;


namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides a static interface for service location for the MugenViewModels.  This will try
    /// to locate a service for the specified IMugenViewModel first, and if it is not available
    /// try to create one with the specified ApplicationContext.  Otherwise it will fail.
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Each tuple is a constructor parameter name and its value; a name that does not match any
        /// parameter has no effect.
        /// </summary>
        TViewModel GetViewModel<TViewModel>(params Tuple<string, object>[] args) where TViewModel : BindableBase;

        TViewModel GetWizardNode<TViewModel>(params Tuple<string, object>[] args)
            where TViewModel : IMugenStateMachineNode;

        /// <summary>
        /// Returns false when no node can be created for the given type.
        /// </summary>
        bool TryGetWizardNode(Type type, out IMugenStateMachineNode node);

        /// <summary>
        /// Creates a popup of the requested type, passing the named arguments.
        /// </summary>
        TPopup GetPopup<TPopup>(params Tuple<string, object>[] args) where TPopup : Popup;
    }
}
