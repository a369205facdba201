/*
 * Non-generic base for all popups. It holds the title, button list, identifier and manager
 * reference, and raises Closed on close so PopupManager can drop the popup from its list.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Unity;

namespace Cyletec.NDI.UI.Dialogs
{
  public abstract class Popup : Cyletec.Mugen.BindableErrorBase
  {
    private string _title;

    public ObservableCollection<PopupButton> Buttons { get; } = new ObservableCollection<PopupButton>();

    /// <summary>
    /// The internal constructor limits direct subclasses to this assembly.
    /// </summary>
    internal Popup() { }

    /// <summary>
    /// Closes Popup.
    /// </summary>
    public virtual void Close()
    {
      Closed?.Invoke(this);
    }

    public string Title
    {
      get { return _title; }
      set { SetProperty(ref _title, value); }
    }

    public string Id
    {
      get; set;
    }

    /// <summary>
    /// Unity fills this in when the popup is resolved from the container; PopupManager.Show also
    /// assigns it.
    /// </summary>
    [Dependency]
    public IPopupManager PopupManager
    {
      get; set;
    }

    public abstract bool IsVisible { get; }
    public abstract Task WaitUntilClosed();

    public event System.Action<Popup> Closed;
  }
}
