/*
 * A popup with one confirm button that closes with PopupResult.OK, enabled only while the base
 * reports no errors.
 */
using Cyletec.Mugen;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Cyletec.NDI.UI.Dialogs
{
	public class OkPopup : Popup<PopupResult>
	{
		public OkPopup() : this(Cyletec.Mugen.Localization.InstallerViewModel_OK)
		{ }

		public OkPopup(string buttonText)
		{
			// The constructor body runs after the empty-string field initializer, so the passed
			// text wins.
			_buttonText = buttonText;

			Buttons.Add(new PopupButton(_buttonText, new RelayCommand(Ok, CanOk), true));
		}
		private string _buttonText = string.Empty;

		public virtual void Ok()
		{
			Close(PopupResult.OK);
		}

		public virtual bool CanOk()
		{
			return !HasErrors;
		}

		public override string ToString()
		{
			// Example: Title "Save" and button "OK" give "Title: Save,ButtonText: OK".
			return string.Join(",", Data.Select(d => d.Key + ": " + d.Value));
		}

		public IDictionary<string, string> Data
		{
			// Builds a new dictionary on every read.
			get
			{
				return new Dictionary<string, string>()
				{
					{ "Title", Title },
					{ "ButtonText", _buttonText },
				};
			}
		}
	}
}
