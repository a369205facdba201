/*
 * The base for view models. Unity fills in its four [Dependency] services by property injection
 * after construction, so they are still null inside constructors. ExecuteFromDispatcher runs an
 * action right away on the UI thread, and otherwise queues it through InvokeAsync and returns
 * before it runs.
 */
using System;
using Cyletec.NDI.UI.Dialogs;
using Prism.Mvvm;
using Unity;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base abstract class for ViewModels
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        [Dependency]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Dependency]
        public IPopupManager PopupManager { get; set; }

        [Dependency]
        public IMessageDispatcher MessageDispatcher { get; set; }

        [Dependency]
        public IApplicationContext AppContext { get; set; }

        protected void ExecuteFromDispatcher(Action action)
        {
            if (WpfHost.IsOffUiThread)
            {
                WpfHost.InvokeAsync(action);
            }
            else
            {
                action();
            }
        }
    }
}
