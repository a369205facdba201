/*
 * Generic popup whose result is delivered through a TaskCompletionSource. Show creates the source,
 * which makes the popup visible. Close(result) completes the source, notifies that IsVisible
 * changed, and raises Closed. The popup is visible only while its task is pending, and enabled
 * only while it is the last popup in its manager's list.
 */
using Cyletec.Mugen;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyletec.NDI.UI.Dialogs
{
  /// <summary>
  /// A popup with a <typeparamref name="TResult"/> result that is returned when <see cref="Close()"/> is closed.
  /// </summary>
  public abstract class Popup<TResult> : Popup
  {
    /// <summary>
    /// Null until the popup is first shown. After the task completes the source stays set, so
    /// IsVisible turns false and a later Show creates a new source.
    /// </summary>
    private TaskCompletionSource<TResult> _completionSource;
    private ICommand _copyToClipboardCommand;

    public Popup() { }


    /// <summary>
    /// Closes popup with default <typeparamref name="TResult"/> result.
    /// </summary>
    public override void Close()
    {
      Close(default(TResult));
    }

    public override Task WaitUntilClosed()
    {
      // A popup that was never shown has nothing to wait for, so an already-completed task is
      // returned.
      if (_completionSource == null)
        return Task.CompletedTask;

      return _completionSource.Task;
    }

    public virtual void Close(TResult result)
    {
      // Only a pending task is completed, so closing twice does not call SetResult again; Closed
      // is still raised on every call.
      if (IsVisible)
      {
        _completionSource.SetResult(result);
      }
      // Raised after SetResult so that bindings read IsVisible as false.
      OnPropertyChanged(nameof(IsVisible));

      base.Close();
    }

    internal Task<TResult> Show()
    {
      // Showing a popup that is already visible returns the same pending task.
      if (IsVisible)
        return _completionSource.Task;

      _completionSource = new TaskCompletionSource<TResult>();
      OnPropertyChanged(nameof(IsVisible));

      return _completionSource.Task;
    }

    public virtual void CopyToClipboard()
    {
    }

    public object BackgroundColor { get; protected set; }

    public override bool IsVisible
    {
      get { return _completionSource != null && !_completionSource.Task.IsCanceled && !_completionSource.Task.IsCompleted && !_completionSource.Task.IsFaulted; }
    }

    public bool IsEnabled
    {
      // PopupManager must be set. Returns true only when this is the most recently added popup
      // still in the manager's list.
      get { return PopupManager.Popups.LastOrDefault() == this; }
    }

    public bool ShowCopyToClipboard
    {
      get { return false; }
    }

    public ICommand CopyToClipboardCommand
    {
      // Created on first access and reused afterwards.
      get { return _copyToClipboardCommand ?? (_copyToClipboardCommand = new RelayCommand(CopyToClipboard)); }
    }
  }
}
