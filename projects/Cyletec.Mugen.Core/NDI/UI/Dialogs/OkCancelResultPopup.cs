/*
 * Extends the OK popup with a Cancel button that closes it with PopupResult.Cancel.
 */
using Cyletec.Mugen;

namespace Cyletec.NDI.UI.Dialogs
{
	public class OkCancelPopup : OkPopup
	{
		public OkCancelPopup() : base()
		{
			// Index 0 puts Cancel ahead of the OK button the base constructor already added.
			Buttons.Insert(0, new PopupButton(Cyletec.Mugen.Localization.InstallerViewModel_Cancel, new RelayCommand(Cancel, CanCancel), false) { IsSecondary = true });
		}

		/// <summary>
		/// This overload only relabels OK and adds no Cancel button.
		/// </summary>
		public OkCancelPopup(string buttonText)
			: base(buttonText)
		{
		}

		public virtual void Cancel()
		{
			Close(PopupResult.Cancel);
		}

		public virtual bool CanCancel()
		{
			return true;
		}
	}
}
