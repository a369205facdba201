using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Cyletec.Mugen.Collections
{
    /// <summary>
    /// Stands in for WPF's System.Windows.Data.ListCollectionView (PresentationFramework, which Mono
    /// lacks) with the members the view models use: a filtered, optionally sorted view over a list
    /// with a current item. The view reads the list again on <see cref="Refresh"/> and whenever the
    /// list raises CollectionChanged. WPF binds to it through its own proxy for ICollectionView.
    /// </summary>
    public class ListCollectionView : ICollectionView
    {
        private readonly IList _source;
        private List<object> _items = new List<object>();
        private Predicate<object> _filter;
        private IComparer _customSort;
        private int _currentPosition = -1;
        private object _currentItem;

        public ListCollectionView(IList list)
        {
            _source = list ?? throw new ArgumentNullException(nameof(list));
            if (_source is INotifyCollectionChanged notifying)
            {
                notifying.CollectionChanged += (s, e) => Refresh();
            }

            _items = Compute();
            // Like WPF, a new view starts on its first item.
            SetCurrent(_items.Count > 0 ? _items[0] : null, _items.Count > 0 ? 0 : -1);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CurrentChanged;
        public event CurrentChangingEventHandler CurrentChanging;

        /// <summary>Items pass when the filter returns true (null: all pass). Setting it refreshes.</summary>
        public Predicate<object> Filter
        {
            get { return _filter; }
            set { _filter = value; Refresh(); }
        }

        /// <summary>Sort order of the view (null: list order). Setting it refreshes.</summary>
        public IComparer CustomSort
        {
            get { return _customSort; }
            set { _customSort = value; Refresh(); }
        }

        public IEnumerable SourceCollection => _source;
        public bool CanFilter => true;
        public bool CanGroup => false;
        public bool CanSort => false;
        public CultureInfo Culture { get; set; }
        public object CurrentItem => _currentItem;
        public int CurrentPosition => _currentPosition;
        public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
        public ReadOnlyObservableCollection<object> Groups => null;
        public bool IsCurrentAfterLast => _currentPosition >= _items.Count && _items.Count > 0;
        public bool IsCurrentBeforeFirst => _currentPosition < 0;
        public bool IsEmpty => _items.Count == 0;
        public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();
        public int Count => _items.Count;

        public bool Contains(object item) => _items.Contains(item);

        public IDisposable DeferRefresh() => new Deferral(this);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        /// <summary>
        /// Reads the list again through the filter and sort. As in WPF, a view with no current item
        /// (before the first, or empty) keeps none; otherwise the current item stays current if it
        /// is still in the view, else the first item becomes current.
        /// </summary>
        public void Refresh()
        {
            var oldItem = _currentItem;
            bool wasBeforeFirst = IsCurrentBeforeFirst;
            _items = Compute();
            if (wasBeforeFirst || _items.Count == 0)
            {
                SetCurrent(null, -1);
            }
            else
            {
                int position = _items.IndexOf(oldItem);
                SetCurrent(position < 0 ? _items[0] : oldItem, position < 0 ? 0 : position);
            }

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool MoveCurrentTo(object item) => MoveCurrentToPosition(item == null ? -1 : _items.IndexOf(item));
        public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);
        public bool MoveCurrentToLast() => MoveCurrentToPosition(_items.Count - 1);
        public bool MoveCurrentToNext() => MoveCurrentToPosition(_currentPosition + 1);
        public bool MoveCurrentToPrevious() => MoveCurrentToPosition(_currentPosition - 1);

        public bool MoveCurrentToPosition(int position)
        {
            if (position < -1 || position > _items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(position));
            }

            var item = position >= 0 && position < _items.Count ? _items[position] : null;
            var changing = new CurrentChangingEventArgs(true);
            CurrentChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                return false;
            }

            SetCurrent(item, position);
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            return item != null;
        }

        private void SetCurrent(object item, int position)
        {
            _currentItem = item;
            _currentPosition = position;
        }

        private List<object> Compute()
        {
            var items = _source.Cast<object>().Where(o => _filter == null || _filter(o)).ToList();
            if (_customSort != null)
            {
                // Stable, like WPF's sort: equal items keep their list order.
                items = items.Select((o, i) => new { o, i }).OrderBy(x => x.o, Comparer<object>.Create(_customSort.Compare)).ThenBy(x => x.i).Select(x => x.o).ToList();
            }

            return items;
        }

        private sealed class Deferral : IDisposable
        {
            private readonly ListCollectionView _view;
            public Deferral(ListCollectionView view) { _view = view; }
            public void Dispose() => _view.Refresh();
        }
    }
}
