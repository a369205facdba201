/*
 * Read-only view over a synchronized observable collection that re-raises the inner list's
 * collection and property change events through a synchronization context captured when the view
 * is built. Handlers attached to the view therefore run on that context's thread.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Cyletec.NDI.UI
{
#pragma warning disable 1591 // don't require public type comments
  public class NDISynchronizedReadOnlyObservableCollection<T> : ReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
  {
    private readonly SynchronizationContext _context;

    public NDISynchronizedReadOnlyObservableCollection(NDISynchronizedObservableCollection<T> list)
      : base((IList<T>)list)
    {
      // Captured on the constructing thread, which should be the UI thread. If no context is
      // current, a default context is used and events are raised on the calling thread.
      _context = SynchronizationContext.Current ?? new SynchronizationContext();

      ((INotifyCollectionChanged)Items).CollectionChanged += HandleCollectionChanged;
      ((INotifyPropertyChanged)Items).PropertyChanged += HandlePropertyChanged;
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      OnCollectionChanged(e);
    }

    private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OnPropertyChanged(e);
    }

    private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      // Copied to a local so that a handler removed by another thread between the null check and
      // the call cannot cause a null invocation; with no subscribers nothing is sent.
      var collectionChanged = CollectionChanged;
      if (collectionChanged == null)
      {
        return;
      }

      // Send is synchronous, so the thread that changed the list waits until every subscriber has
      // handled the event.
      _context.Send(state => collectionChanged(this, e), null);
    }

    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      var propertyChanged = PropertyChanged;
      if (propertyChanged == null)
      {
        return;
      }

      _context.Send(state => propertyChanged(this, e), null);
    }
  }
#pragma warning restore 1591 // restore comment requirement
}
