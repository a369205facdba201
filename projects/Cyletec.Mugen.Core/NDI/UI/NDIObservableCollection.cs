using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}"/> that can also take several items at once.
    /// </summary>
    public class NDIObservableCollection<T> : ObservableCollection<T>
    {
        public NDIObservableCollection()
        {
        }

        public NDIObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Appends the items and raises a single Reset notification for all of them.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
