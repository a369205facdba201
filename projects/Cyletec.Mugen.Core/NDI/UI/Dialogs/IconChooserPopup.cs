/*
 * An OK/Cancel popup titled with the localized select-icon text, keeping the chosen icon as a
 * string that notifies on change.
 */
namespace Cyletec.NDI.UI.Dialogs {
    public class IconChooserPopup : OKCancelPopup {
        private string _selectedIcon;

        public IconChooserPopup() {
            Title = Mugen.Localization.Titles_SelectIcon;
        }

        public string SelectedIcon {
            get { return _selectedIcon; }
            set {
                this.SetProperty(ref _selectedIcon, value);
            }
        }
    }
}
