/*
 * Shows popups and tracks the open ones. Given a type, it resolves the popup from the Unity
 * container. It starts each popup's completion task and keeps the popup in a read-only observable
 * list until its Closed event fires. Popup<TResult>.IsEnabled treats the last entry in that list
 * as the active popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;

namespace Cyletec.NDI.UI.Dialogs
{
  public class PopupManager : IPopupManager
  {
    private readonly IUnityContainer _services;
    private readonly ObservableCollection<Popup> _popups = new ObservableCollection<Popup>();

    public PopupManager(IUnityContainer services)
    {
      _services = services;

      Popups = new ReadOnlyObservableCollection<Popup>(_popups);
    }

    public Task<PopupResult> Show<TPopup>() where TPopup : StandardPopup
    {
      TPopup popup = _services.Resolve<TPopup>();
      return Show(popup);
    }

    public Task<PopupResult> Show<TPopup>(params Tuple<string, object>[] args) where TPopup : StandardPopup
    {
      // Each tuple is a parameter name and value, passed to Unity as a ParameterOverride for the
      // popup's constructor.
      var popup = _services.Resolve<TPopup>(args.Select(a => new ParameterOverride(a.Item1, a.Item2)).ToArray());
      return Show(popup);
    }

    public Task<TResult> Show<TPopup, TResult>() where TPopup : Popup<TResult>
    {
      TPopup popup = _services.Resolve<TPopup>();
      return Show<TResult>(popup);
    }

    public Task<PopupResult> Show(StandardPopup popup)
    {
      return Show<PopupResult>(popup);
    }

    public Task<TResult> Show<TResult>(Popup<TResult> popup)
    {
      // Assigned before showing so that IsEnabled can read this manager's Popups.
      popup.PopupManager = this;

      // If the popup is already visible, Show returns its pending task instead of creating a new
      // one.
      var task = popup.Show();
      popup.Closed += OnPopupClosed;

      _popups.Add(popup);
      return task;
    }

    /// <summary>
    /// Unsubscribing here means the popup no longer references the manager through this handler
    /// once it has closed.
    /// </summary>
    private void OnPopupClosed(Popup popup)
    {
      _popups.Remove(popup);
      popup.Closed -= OnPopupClosed;
    }

    public ReadOnlyObservableCollection<Popup> Popups { get; private set; }
  }
}
