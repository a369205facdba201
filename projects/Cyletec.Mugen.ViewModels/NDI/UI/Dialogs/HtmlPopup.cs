/*
 * An OK popup with the localized Done label, showing HTML fixed at construction.
 */
namespace Cyletec.NDI.UI.Dialogs {
    public class HtmlPopup : OKPopup {
        public HtmlPopup(string html) : base(Mugen.Localization.Labels_Done) {
            Html = html;
        }

        public string Html { get; private set; }
    }
}
