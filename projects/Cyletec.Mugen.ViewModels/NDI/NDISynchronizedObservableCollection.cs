using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// An <see cref="NDIObservableCollection{T}"/> whose change notifications are raised on the
    /// synchronization context it was built on (the UI thread's), so that lists bound to a view
    /// can be changed from worker threads.
    /// </summary>
    public class NDISynchronizedObservableCollection<T> : NDIObservableCollection<T>
    {
        private readonly SynchronizationContext _context;

        public NDISynchronizedObservableCollection()
            : this(new T[0], SynchronizationContext.Current)
        {
        }

        public NDISynchronizedObservableCollection(IEnumerable<T> collection)
            : this(collection, SynchronizationContext.Current)
        {
        }

        public NDISynchronizedObservableCollection(IEnumerable<T> collection, SynchronizationContext context)
            : base(collection)
        {
            _context = context;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            Raise(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Raise(() => base.OnPropertyChanged(e));
        }

        private void Raise(System.Action raise)
        {
            if (_context == null || _context == SynchronizationContext.Current)
            {
                raise();
            }
            else
            {
                _context.Send(state => raise(), null);
            }
        }
    }
}
