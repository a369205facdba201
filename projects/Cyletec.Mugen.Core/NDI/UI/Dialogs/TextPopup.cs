namespace Cyletec.NDI.UI.Dialogs
{
    /// <summary>
    /// An OK/Cancel popup with one line of text the user can edit.
    /// </summary>
    public class TextPopup : OKCancelPopup
    {
        private string _text;

        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }
    }
}
