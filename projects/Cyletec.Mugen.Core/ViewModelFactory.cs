using System;
using System.Linq;
using Cyletec.NDI.UI.Dialogs;
using Prism.Mvvm;
using Unity;
using Unity.Resolution;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This is the view model factory. It is used to aide in creating the view model which the view wants to consume.
    /// All view models are using Unity, hence the use of the <see cref="IUnityContainer"/>
    /// </summary>
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IUnityContainer _unityContainer;

        /// <summary>
        /// This is the default constructor for the view model factory which accepts the unity container
        /// as its only param.
        /// </summary>
        /// <param name="unityContainer"></param>
        public ViewModelFactory(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            // The factory registers itself as IViewModelFactory, so the [Dependency] properties on
            // ViewModelBase receive this instance.
            _unityContainer.RegisterInstance(typeof(IViewModelFactory),this);
        }

        /// <summary>
        /// This method accepts an array of tuples of <see cref="string"/> &
        /// <see cref="System.Object"/> and builds an array of RessolverOverride
        /// and passes them as parameters into the constructor.
        /// This method returns an <see cref="object"/> which can then be cast by the invoke.
        /// </summary>
        /// <typeparam name="TViewModel"></typeparam>
        /// <param name="args"></param>
        /// <returns></returns>
        public TViewModel GetViewModel<TViewModel>(params Tuple<string, object>[] args)
            where TViewModel : BindableBase
        {
            // Each tuple is (constructor parameter name, value). The names must match the
            // constructor's parameter names exactly, or Unity does not apply that override.
            return _unityContainer.Resolve<TViewModel>(
                args.Select(a => new ParameterOverride(a.Item1, a.Item2)).ToArray());
        }

        public TViewModel GetWizardNode<TViewModel>(params Tuple<string, object>[] args)
            where TViewModel : IMugenStateMachineNode
        {
            return _unityContainer.Resolve<TViewModel>(
                args.Select(a => new ParameterOverride(a.Item1, a.Item2)).ToArray());
        }

        public TPopup GetPopup<TPopup>(params Tuple<string, object>[] args)
            where TPopup : Popup
        {
            return _unityContainer.Resolve<TPopup>(
                args.Select(a => new ParameterOverride(a.Item1, a.Item2)).ToArray());
        }

        public bool TryGetWizardNode(Type type, out IMugenStateMachineNode node)
        {
            // The resolved object is cast with "as", so a type that resolves but does not
            // implement the node interface returns false instead of throwing.
            node = _unityContainer.Resolve(type) as IMugenStateMachineNode;
            return node != null;
        }
    }
}
