/*
 * A read-only view over an NDIObservableCollection that raises the source's collection and
 * property change events again, with itself as sender. Each event goes synchronously through the
 * SynchronizationContext captured when the view is built, so handlers run on that context even
 * when the source changes on another thread. With no current context, a plain
 * SynchronizationContext is used, and its Send runs the handler on the calling thread.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cyletec.NDI.UI {
    public class NDIReadOnlyObservableCollection<T> : ReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged {
        private readonly SynchronizationContext _context;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public NDIReadOnlyObservableCollection(NDIObservableCollection<T> list) : base(list) {
            if (SynchronizationContext.Current == null) {
                _context = new SynchronizationContext();
            } else {
                _context = SynchronizationContext.Current;
            }

            ((INotifyCollectionChanged)Items).CollectionChanged += HandleCollectionChanged;
            ((INotifyPropertyChanged)Items).PropertyChanged += HandlePropertyChanged;
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnCollectionChanged(e);
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnPropertyChanged(e);
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            // The handler is copied to a local before the null check, so an unsubscribe on another
            // thread between the check and the call cannot leave it null.
            var collectionChanged = CollectionChanged;
            if (collectionChanged == null) {
                return;
            }
            // Send waits until the handlers have finished, so the source's change does not
            // complete before listeners have seen it.
            _context.Send(state => {
                collectionChanged(this, e);
            }, null);
        }

        private void OnPropertyChanged(PropertyChangedEventArgs e) {
            var propertyChanged = PropertyChanged;
            if (propertyChanged == null) {
                return;
            }
            _context.Send(state => {
                propertyChanged(this, e);
            }, null);
        }
    }
}
