/*
 * Adds a popup reference to the wizard state machine; the constructor stores the popup and passes
 * the other three dependencies to the base constructor.
 */
namespace Cyletec.Mugen
{
    public class PopupStateMachine : MugenStateMachine
    {
        public PopupStateMachine(Cyletec.NDI.UI.Dialogs.Popup popup, IMouseService mouseService, IViewModelFactory viewModelFactory, Cyletec.NDI.UI.Dialogs.IMessageDispatcher messageDispatcher)
            : base(mouseService, viewModelFactory, messageDispatcher)
        {
            this.Popup = popup;
        }

        public Cyletec.NDI.UI.Dialogs.Popup Popup
        {
            get;
            // The private setter lets only this class change the popup, and the shown code sets it
            // only in the constructor.
            private set;
        }
    }
}
