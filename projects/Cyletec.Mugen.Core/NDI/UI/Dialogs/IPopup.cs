/*
 * Contract for a titled popup whose Show task yields a PopupResult, plus a Closed event.
 */
using System;
using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Dialogs
{
	public interface IPopup
	{
		NDIObservableCollection<PopupButton> Buttons { get; }
		bool IsVisible { get; }
		string Title { get; set; }
		Task<PopupResult> Show();
		event EventHandler<PopupEventArgs> Closed;
	}
}
