/*
 * A progress popup that receives integer percentages and status text through IProgress<int> and
 * IProgress<string>, and exposes them as the bindable Percent and Text. Cancellation is available
 * only when a CancellationTokenSource is present. Callers can pass that source's token to the work
 * being reported on.
 */
using Cyletec.Mugen;
using System;
using System.Threading;
using System.Windows.Input;

namespace Cyletec.NDI.UI.Dialogs
{
  public class ProgressPopup : StandardPopup, IProgress<int>, IProgress<string>
  {
    private readonly CancellationTokenSource _cancellationTokenSource;
    private ICommand _cancelCommand;
    private int _percent;
    private string _text;

    /// <summary>
    /// null picks the CancellationTokenSource overload, because null cannot convert to bool; the
    /// resulting popup is not cancellable.
    /// </summary>
    public ProgressPopup() : this(null)
    {
    }

    /// <summary>
    /// true creates a new source; false leaves it null.
    /// </summary>
    public ProgressPopup(bool isCancellable) : this(isCancellable ? new CancellationTokenSource() : null)
    {

    }

    public ProgressPopup(CancellationTokenSource cancellationTokenSource)
    {
      _cancellationTokenSource = cancellationTokenSource;
    }

    public void Cancel()
    {
      // With no source, Cancel does nothing.
      if (!IsCancellable) return;
      _cancellationTokenSource.Cancel();
    }

    public void Report(int percent)
    {
      // There is no range check, so any int is stored as given.
      Percent = percent;
    }

    public void Report(string message)
    {
      Text = message;
    }

    public int Percent
    {
      get { return _percent; }
      set { SetProperty(ref _percent, value); }
    }

    public string Text
    {
      get { return _text; }
      set { SetProperty(ref _text, value); }
    }

    public bool IsCancellable
    {
      get { return _cancellationTokenSource != null; }
    }

    public CancellationTokenSource CancellationTokenSource
    {
      get { return _cancellationTokenSource; }
    }

    public ICommand CancelCommand
    {
      // Created on first use; it runs Cancel, which does nothing when the popup is not
      // cancellable.
      get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel)); }
    }

  }
}
