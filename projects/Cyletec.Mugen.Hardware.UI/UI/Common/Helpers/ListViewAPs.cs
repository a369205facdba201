/*
 * Attached properties that add behaviour to WPF ListView and ListBox controls: they keep GridView
 * column widths within limits while a header gripper is dragged, scroll back to the top when a
 * list becomes visible, keep the selection in step with a bound IList, sort on GridView header
 * clicks, keep vertical scrolling in step across named groups of list views, and expose the
 * vertical offset as a bindable value. Each public property's change callback subscribes or
 * unsubscribes event handlers on the target control, and those handlers do the work. Static state
 * is shared across all controls: a dictionary from bound collections to the list boxes using them,
 * a dictionary of scroll groups holding weak references, and two static flags that stop scroll
 * updates from echoing back. Sort state lives on the controls themselves, in the private
 * LastSortedColumnHeader property on the ListView and in ColumnSortState on each header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Cyletec.Mugen.UI.Common.Helpers
{
    public static class ListViewAPs
    {
        #region MinWidth / MaxWidth

        #region MinWidth

        /// <summary>
        /// Minimum column width in device-independent units; the default 0 leaves columns
        /// unclamped, because the callback attaches the drag handler only for values above zero.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.RegisterAttached("MinWidth", typeof(double), typeof(ListViewAPs), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(MinWidth_Changed)));

        public static void SetMinWidth(ListView Element, double value)
        {
            Element.SetValue(MinWidthProperty, value);
        }

        public static double GetMinWidth(ListView Element)
        {
            return (double)Element.GetValue(MinWidthProperty);
        }

        private static void MinWidth_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListView TheListView = d as ListView;
            if (null == TheListView)
                return;

            // Removing before adding keeps a single handler when the value moves from one positive
            // number to another, e.g. 40 then 60. Passing true for handledEventsToo lets the
            // handler run even when an earlier handler on the route has marked the DragDelta event
            // handled.
            if ((double)e.NewValue > 0.0)
            {
                TheListView.RemoveHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(MinWidth_Thumb_OnDragDelta));
                TheListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(MinWidth_Thumb_OnDragDelta), true);
            }
            else
            {
                // Zero or a negative value turns clamping off; removing a handler that was never
                // added does nothing.
                TheListView.RemoveHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(MinWidth_Thumb_OnDragDelta));
            }

        }

        /// <summary>
        /// Runs for every Thumb drag that bubbles through the ListView, including thumbs that are
        /// not column grippers, so the following checks narrow it down to a Thumb templated inside
        /// a GridViewColumnHeader.
        /// </summary>
        private static void MinWidth_Thumb_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            ListView TheListView = sender as ListView;
            if (null == TheListView)
                return;

            // Ensure Original source is a Thumb
            Thumb TheThumb = e.OriginalSource as Thumb;
            if (null == TheThumb)
                return;

            // Ensure is Part of Header Column
            GridViewColumnHeader TheColumnHeader = TheThumb.TemplatedParent as GridViewColumnHeader;
            if (null == TheColumnHeader)
                return;

            // The width is corrected only after the drag step. With a minimum of 50, a drag that
            // leaves ActualWidth at 42 sets Width back to 50, while a drag to 80 is left alone.
            GridViewColumn ChangedColumn = TheColumnHeader.Column;
            double minWidth = GetMinWidth(TheListView);
            if (ChangedColumn.ActualWidth < minWidth)
            {
                ChangedColumn.Width = minWidth;
            }

        }
        #endregion

        #region MaxWidth

        /// <summary>
        /// Maximum column width; as with MinWidth, 0 means no limit and only positive values attach
        /// the handler.
        /// </summary>
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.RegisterAttached("MaxWidth", typeof(double), typeof(ListViewAPs), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(MaxWidth_Changed)));

        public static void SetMaxWidth(ListView Element, double value)
        {
            Element.SetValue(MaxWidthProperty, value);
        }

        public static double GetMaxWidth(ListView Element)
        {
            return (double)Element.GetValue(MaxWidthProperty);
        }

        private static void MaxWidth_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListView TheListView = d as ListView;
            if (null == TheListView)
                return;

            if ((double)e.NewValue > 0.0)
            {
                TheListView.RemoveHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(MaxWidth_Thumb_OnDragDelta));
                TheListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(MaxWidth_Thumb_OnDragDelta), true);
            }
            else
            {
                TheListView.RemoveHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(MaxWidth_Thumb_OnDragDelta));
            }

        }

        /// <summary>
        /// Works like MinWidth_Thumb_OnDragDelta with the comparison reversed, reaching the column
        /// through the same Thumb to GridViewColumnHeader chain.
        /// </summary>
        private static void MaxWidth_Thumb_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            ListView TheListView = sender as ListView;
            if (null == TheListView)
                return;

            // Ensure Original source is a Thumb
            Thumb TheThumb = e.OriginalSource as Thumb;
            if (null == TheThumb)
                return;

            // Ensure is Part of Header Column
            GridViewColumnHeader TheColumnHeader = TheThumb.TemplatedParent as GridViewColumnHeader;
            if (null == TheColumnHeader)
                return;

            GridViewColumn ChangedColumn = TheColumnHeader.Column;
            double maxWidth = GetMaxWidth(TheListView);
            // With a maximum of 200, a column whose ActualWidth reads 230 during the drag is set
            // back to 200. When both MinWidth and MaxWidth are set, each handler runs on its own
            // for the same event.
            if (ChangedColumn.ActualWidth > maxWidth)
            {
                ChangedColumn.Width = maxWidth;
            }

        }
        #endregion

        #endregion

        #region ScrollToStartWhenMadeVisible

        /// <summary>
        /// When true, the list is scrolled to its top each time IsVisible turns true, not only the
        /// first time.
        /// </summary>
        public static readonly DependencyProperty ScrollToStartWhenMadeVisibleProperty = DependencyProperty.RegisterAttached("ScrollToStartWhenMadeVisible", typeof(bool), typeof(ListViewAPs), new FrameworkPropertyMetadata(false, ScrollToStartWhenMadeVisible_Changed));

        public static void SetScrollToStartWhenMadeVisible(ListView Element, bool value)
        {
            Element.SetValue(ScrollToStartWhenMadeVisibleProperty, value);
        }

        public static bool GetScrollToStartWhenMadeVisible(ListView Element)
        {
            return (bool)Element.GetValue(ScrollToStartWhenMadeVisibleProperty);
        }

        private static void ScrollToStartWhenMadeVisible_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListView TheListView = d as ListView;
            if (null == TheListView)
                return;

            // Unsubscribing before subscribing means that setting true repeatedly still leaves one
            // handler.
            if ((bool)e.NewValue)
            {
                TheListView.IsVisibleChanged -= ScrollToStartWhenMadeVisible_TheListView_IsVisibleChanged;
                TheListView.IsVisibleChanged += ScrollToStartWhenMadeVisible_TheListView_IsVisibleChanged;
            }
            else
            {
                TheListView.IsVisibleChanged -= ScrollToStartWhenMadeVisible_TheListView_IsVisibleChanged;

            }

        }

        private static void ScrollToStartWhenMadeVisible_TheListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ListView TheListView = sender as ListView;
            if (null == TheListView)
                return;

            // Changes to hidden are ignored; only the change to visible resets the scroll.
            if (!TheListView.IsVisible)
                return;

            // Do The Actual Work
            System.Reflection.FieldInfo hostField = typeof(ItemsControl).GetField("_itemsHost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The items host panel is read through the non-public _itemsHost field of
            // ItemsControl. The offset is reset only when that panel is a VirtualizingStackPanel;
            // any other panel type, or a host that does not exist yet, leaves the scroll position
            // as it is.
            VirtualizingStackPanel host = hostField.GetValue(TheListView) as VirtualizingStackPanel;
            if (null != host)
            {
                host.SetVerticalOffset(0);
            }

        }

        #endregion

        #region SelectedItems

        /// <summary>
        /// Bindable mirror of the selection for a ListBox or ListView. Items the user selects are
        /// written into the bound IList. When the list also implements INotifyCollectionChanged,
        /// adds and removes made in code are pushed back into the control's selection.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(ListViewAPs), new FrameworkPropertyMetadata(null, SelectedItems_Changed));

        public static void SetSelectedItems(ListBox Element, IList value)
        {
            Element.SetValue(SelectedItemsProperty, value);
        }

        public static IList GetSelectedItems(ListBox Element)
        {
            return (IList)Element.GetValue(SelectedItemsProperty);
        }

        /// <summary>
        /// Maps each bound observable collection to every list box currently bound to it, so one
        /// collection change can update several controls. ConfigureListView adds entries and
        /// OnListViewUnloaded removes list boxes from them; the dictionary keys themselves are
        /// never removed.
        /// </summary>
        private static readonly Dictionary<INotifyCollectionChanged, List<ListBox>> _collectionMapping = new Dictionary<INotifyCollectionChanged, List<ListBox>>();

        private static void SelectedItems_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox TheListView = d as ListBox;
            if (null == TheListView)
                return;

            // Runs for every new value, including null; in that case ConfigureListView only
            // subscribes the control events and skips the collection work.
            ConfigureListView(TheListView);
        }

        /// <summary>
        /// Subscribes the control and, when the bound list is observable, registers the control
        /// under that collection in _collectionMapping. It then copies the list into the control's
        /// selection. Called on every value change and again on each reload after an Unloaded.
        /// </summary>
        private static void ConfigureListView(ListBox listView)
        {
            // Unloaded drops the selection sync; its handler then queues this method to run again
            // on the next Loaded.
            listView.Unloaded += OnListViewUnloaded;
            listView.SelectionChanged += OnListViewSelectionChanged;

            if (GetSelectedItems(listView) is INotifyCollectionChanged notifyCollection)
            {
                notifyCollection.CollectionChanged += OnSelectedItemsCollectionChanged;

                // One collection may back several list boxes, so its list is created on first use
                // and each list box appears in it at most once.
                if (!_collectionMapping.ContainsKey(notifyCollection))
                    _collectionMapping[notifyCollection] = new List<ListBox>();

                if (!_collectionMapping[notifyCollection].Contains(listView))
                    _collectionMapping[notifyCollection].Add(listView);
            }

            // Items already in the bound collection are pushed into the control's selection. In
            // Multiple mode every item is added. In Single mode each assignment replaces the one
            // before, so the last item in the collection ends up selected. In Extended mode this
            // loop selects nothing.
            if (null != GetSelectedItems(listView))
            {
                foreach (object item in GetSelectedItems(listView))
                {
                    if (listView.SelectedItems.Contains(item))
                        continue;

                    if (listView.SelectionMode == System.Windows.Controls.SelectionMode.Multiple)
                    {
                        listView.SelectedItems.Add(item);
                    }
                    else
                    {
                        if (listView.SelectionMode == System.Windows.Controls.SelectionMode.Single)
                        {
                            listView.SelectedItem = item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collection changes raised off the UI thread are posted to the dispatcher and handled
        /// there again, because WPF controls and their selection can only be changed on the thread
        /// that owns them.
        /// </summary>
        private static void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (System.Threading.Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                Application.Current.Dispatcher.InvokeAsync(delegate { OnSelectedItemsCollectionChanged(sender, e); });
                return;
            }


            INotifyCollectionChanged sourceCollection = (INotifyCollectionChanged)sender;

            // Only Add, Remove and Reset are mirrored; Replace and Move leave the controls'
            // selection unchanged.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    foreach (ListBox targetListView in _collectionMapping[sourceCollection])
                    {
                        // The Contains check also breaks the round trip: selecting the item raises
                        // SelectionChanged, and OnListViewSelectionChanged skips the item because
                        // the collection already holds it.
                        if (!targetListView.SelectedItems.Contains(item))
                        {
                            if (targetListView.SelectionMode == System.Windows.Controls.SelectionMode.Single)
                                targetListView.SelectedItem = item;
                            else
                                targetListView.SelectedItems.Add(item);
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    foreach (ListBox targetListView in _collectionMapping[sourceCollection])
                    {
                        targetListView.SelectedItems.Remove(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset clears the selection in every list box sharing the collection, whatever
                // the collection holds afterwards.
                foreach (ListBox targetListView in _collectionMapping[sourceCollection])
                {
                    targetListView.SelectedItems.Clear();
                }
            }
        }

        /// <summary>
        /// Pushes the user's selection changes into the bound IList, the opposite direction to
        /// OnSelectedItemsCollectionChanged.
        /// </summary>
        private static void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox SourceListView = sender as ListBox;

            // An event raised while the control has no items is ignored, so removals reported at
            // that moment are not copied into the bound collection.
            if (SourceListView.Items.Count == 0)
                return;

            IList collection = GetSelectedItems(SourceListView);
            // SelectionChanged bubbles, so requiring the control itself as the original source
            // rejects events from selectors nested inside item templates.
            if (null == collection || e.OriginalSource != SourceListView)
                return;

            // Add New Items

            foreach (object addedItem in e.AddedItems)
            {
                // The Contains checks keep the bound collection free of duplicates and stop the
                // echo from OnSelectedItemsCollectionChanged from adding an item twice.
                if (!collection.Contains(addedItem))
                    collection.Add(addedItem);
            }

            // Remove Old ItemsControl

            foreach (object removedItem in e.RemovedItems)
            {
                if (collection.Contains(removedItem))
                    collection.Remove(removedItem);
            }

        }

        /// <summary>
        /// Registered by OnListViewUnloaded. It removes itself first so each reload reconfigures
        /// once, then restores the subscriptions that Unloaded dropped.
        /// </summary>
        private static void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
            (sender as ListBox).Loaded -= OnListViewLoaded;

            ConfigureListView(sender as ListBox);
        }

        /// <summary>
        /// Drops the selection and collection subscriptions while the control is out of the tree
        /// and queues reconfiguration for its next Loaded.
        /// </summary>
        private static void OnListViewUnloaded(object sender, RoutedEventArgs e)
        {
            ListBox TheListView = sender as ListBox;

            TheListView.SelectionChanged -= OnListViewSelectionChanged;
            TheListView.Loaded += OnListViewLoaded;

            // When the bound value is observable, only that collection's entry is touched.
            // Otherwise the list box is removed from every entry, since the collection it was
            // registered under cannot be read from the property.
            if (GetSelectedItems(TheListView) is INotifyCollectionChanged sourceCollection)
            {
                sourceCollection.CollectionChanged -= OnSelectedItemsCollectionChanged;
                _collectionMapping[sourceCollection].Remove(TheListView);
            }
            else
            {
                foreach (KeyValuePair<INotifyCollectionChanged,
                    List<ListBox>> entry in _collectionMapping)
                {
                    entry.Value.Remove(TheListView);
                }
            }
        }

        #endregion

        #region AreColumnsSortable

        /// <summary>
        /// Turns on sorting by header click for GridView columns; only a change to true is handled.
        /// </summary>
        public static readonly DependencyProperty AreColumnsSortableProperty = DependencyProperty.RegisterAttached("AreColumnsSortable", typeof(bool), typeof(ListViewAPs), new FrameworkPropertyMetadata(false, AreColumnsSortable_Changed));

        public static void SetAreColumnsSortable(ListView Element, bool value)
        {
            Element.SetValue(AreColumnsSortableProperty, value);
        }

        public static bool GetAreColumnsSortable(ListView Element)
        {
            return (bool)Element.GetValue(AreColumnsSortableProperty);
        }

        private static void AreColumnsSortable_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListView TheListView = d as ListView;
            if (null == TheListView)
                return;

            // GridViewColumnHeader derives from ButtonBase, so header clicks bubble up to the
            // ListView as ButtonBase.ClickEvent and reach the handler added here.
            if ((bool)e.NewValue)
            {
                // ItemsSource DP Property Mapping requires PropertyChangeNotifier (AKA... a hack!)
                PropertyChangeNotifier itemsSourcePropertyChangeNotifier = new PropertyChangeNotifier(TheListView, ItemsControl.ItemsSourceProperty);
                itemsSourcePropertyChangeNotifier.ValueChanged += AreColumnsSortable_ListView_ItemsSourceChanged;

                // Click
                TheListView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(AreColumnsSortable_GridViewColumnHeader_Click));
            }

        }

        private static void AreColumnsSortable_ListView_ItemsSourceChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each header click either flips the direction of the column that is already sorted or
        /// starts a new ascending sort on another column. Sorting happens only when ItemsSource is
        /// itself a ListCollectionView and the column has a ColumnSortProperty; otherwise the click
        /// is ignored.
        /// </summary>
        private static void AreColumnsSortable_GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ListView TheListView = sender as ListView;
            if (null == TheListView)
                return;

            // Get The GridViewColumnHeader That Was Clicked On
            GridViewColumnHeader TheGridViewColumnHeader = e.OriginalSource as GridViewColumnHeader;

            // Get The ItemsSource As A CollectionView
            ListCollectionView listCollectionView = TheListView.ItemsSource as ListCollectionView;

            // Clicks from other buttons inside the ListView also arrive here; any click whose
            // original source is not a header is ignored.
            if (null == TheGridViewColumnHeader ||
                null == listCollectionView)
                return;

            // Get The GridViewColumn Corresponding To The GridViewColumnHeader
            GridViewColumn TheGridViewColumn = TheGridViewColumnHeader.Column;
            // A header with no Column is ignored.
            if (null == TheGridViewColumn)
                return;

            // Get Sort Property/String
            string sortProperty = GetColumnSortProperty(TheGridViewColumn);
            // No Sort Property/String
            if (string.IsNullOrEmpty(sortProperty))
                return;

            // Should We Sort As VersionNumber (E.G. XXX.XXX.XXX.XXX)
            bool sortAsVersionNumber = GetColumnSortAsVersionNumber(TheGridViewColumn);

            // For one column the sequence is: first click ascending, second descending, third
            // ascending again. Clicking a different column starts again at ascending and clears
            // the previous header's state.
            GridViewColumnHeader lastSortedColumnHeader = GetLastSortedColumnHeader(TheListView);
            if (lastSortedColumnHeader == TheGridViewColumnHeader)
            {
                ListSortDirection? oldState = GetColumnSortState(lastSortedColumnHeader);
                // The new-column branch always sets a state on the header it records as last
                // sorted, so a missing state here breaks that rule and throws.
                if (!oldState.HasValue)
                    throw new InvalidOperationException();

                // Version-number columns sort with a CustomSort comparer instead of
                // SortDescriptions; passing true inverts the comparison, which gives descending
                // order.
                if (sortAsVersionNumber)
                {
                    if (ListSortDirection.Ascending == oldState)
                    {
                        // oldState = ListSortDirection.Ascending
                        listCollectionView.CustomSort = new VersionNumberComparer(sortProperty, true);
                        SetColumnSortState(TheGridViewColumnHeader, ListSortDirection.Descending);
                    }
                    else if (ListSortDirection.Descending == oldState)
                    {
                        // oldState = ListSortDirection.Descending
                        listCollectionView.CustomSort = new VersionNumberComparer(sortProperty, false);
                        SetColumnSortState(TheGridViewColumnHeader, ListSortDirection.Ascending);
                    }
                }
                else
                {
                    // Clearing first leaves the clicked column as the single sort key.
                    listCollectionView.SortDescriptions.Clear();

                    if (ListSortDirection.Ascending == oldState)
                    {
                        // oldState = ListSortDirection.Ascending
                        listCollectionView.SortDescriptions.Add(new SortDescription(sortProperty, ListSortDirection.Descending));
                        SetColumnSortState(TheGridViewColumnHeader, ListSortDirection.Descending);
                    }
                    else if (ListSortDirection.Descending == oldState)
                    {
                        // oldState = ListSortDirection.Descending
                        listCollectionView.SortDescriptions.Add(new SortDescription(sortProperty, ListSortDirection.Ascending));
                        SetColumnSortState(TheGridViewColumnHeader, ListSortDirection.Ascending);
                    }
                }
            }
            else
            {
                // Both sort mechanisms are cleared, so a comparer from a version-number column
                // does not stay active after switching to a property sort, and the reverse.
                listCollectionView.SortDescriptions.Clear();
                listCollectionView.CustomSort = null;
                if (sortAsVersionNumber)
                {
                    listCollectionView.CustomSort = new VersionNumberComparer(sortProperty, false);
                }
                else
                {
                    listCollectionView.SortDescriptions.Add(new SortDescription(sortProperty, ListSortDirection.Ascending));
                }

                // Null marks the old header as unsorted, the same state as a header that was never
                // clicked.
                if (null != lastSortedColumnHeader)
                    SetColumnSortState(lastSortedColumnHeader, null);
                SetColumnSortState(TheGridViewColumnHeader, ListSortDirection.Ascending);
                SetLastSortedColumnHeader(TheListView, TheGridViewColumnHeader);
            }




        }

        /// <summary>
        /// Records, per ListView, the header that owns the current sort. It stores the header
        /// element itself, so the toggle above depends on clicks coming from that same header
        /// instance.
        /// </summary>
        private static readonly DependencyProperty LastSortedColumnHeaderProperty = DependencyProperty.RegisterAttached("LastSortedColumnHeader", typeof(GridViewColumnHeader), typeof(ListViewAPs), new FrameworkPropertyMetadata(null));
        private static void SetLastSortedColumnHeader(ListView Element, GridViewColumnHeader value)
        {
            Element.SetValue(LastSortedColumnHeaderProperty, value);
        }
        private static GridViewColumnHeader GetLastSortedColumnHeader(ListView Element)
        {
            return (GridViewColumnHeader)Element.GetValue(LastSortedColumnHeaderProperty);
        }


        /// <summary>
        /// Comparer for version-number columns. It reads the named property from each row by
        /// reflection, treats a value that is not a string, or is empty, as empty, and passes two
        /// non-empty strings to VersionNumberStringComparer.
        /// </summary>
        class VersionNumberComparer : IComparer
        {
            public VersionNumberComparer(string VersionNumberProperty, bool InvertResult)
            {
                this.InvertResult = InvertResult;
                this.VersionNumberProperty = VersionNumberProperty;
            }
            public string VersionNumberProperty { get; private set; }
            public bool InvertResult { get; private set; }
            public int Compare(object x, object y)
            {
                // The property is looked up on the runtime type of each row on every comparison,
                // so rows of different types work as long as each has a public property with that
                // name.
                object xObj = x.GetType().GetProperty(VersionNumberProperty).GetGetMethod().Invoke(x, null);
                object yObj = y.GetType().GetProperty(VersionNumberProperty).GetGetMethod().Invoke(y, null);
                string xString = xObj as string;
                string yString = yObj as string;

                // Empty values sort first when ascending and last when inverted. With x empty and
                // y "2.1" the result is -1, or 1 when InvertResult is true; two empty values
                // compare equal.
                if (string.IsNullOrEmpty(xString))
                {
                    if (string.IsNullOrEmpty(yString))
                        return 0;
                    else
                        return InvertResult ? 1 : -1;
                }
                else if (string.IsNullOrEmpty(yString))
                {
                    return InvertResult ? -1 : 1;
                }

                VersionNumberStringComparer xVersionNumberSringComparer = new VersionNumberStringComparer(xString);
                VersionNumberStringComparer yVersionNumberSringComparer = new VersionNumberStringComparer(yString);

                int result = xVersionNumberSringComparer.CompareTo(yVersionNumberSringComparer);
                // Inverting negates the result, so a positive comparison becomes negative and the
                // order reverses.
                return InvertResult ? -result : result;
            }
        }

        #region ColumnSortProperty

        /// <summary>
        /// Property path used to sort the column; a null or empty path makes the column unsortable.
        /// </summary>
        public static readonly DependencyProperty ColumnSortPropertyProperty = DependencyProperty.RegisterAttached("ColumnSortProperty", typeof(string), typeof(ListViewAPs), new FrameworkPropertyMetadata(null));

        public static void SetColumnSortProperty(GridViewColumn Element, string value)
        {
            Element.SetValue(ColumnSortPropertyProperty, value);
        }

        public static string GetColumnSortProperty(GridViewColumn Element)
        {
            return (string)Element.GetValue(ColumnSortPropertyProperty);
        }


        #endregion

        #region ColumnSortAsVersionNumber

        /// <summary>
        /// When true, the column is sorted by VersionNumberComparer on the string value named by
        /// ColumnSortProperty instead of by a SortDescription.
        /// </summary>
        public static readonly DependencyProperty ColumnSortAsVersionNumberProperty = DependencyProperty.RegisterAttached("ColumnSortAsVersionNumber", typeof(bool), typeof(ListViewAPs), new FrameworkPropertyMetadata(false));

        public static void SetColumnSortAsVersionNumber(GridViewColumn Element, bool value)
        {
            Element.SetValue(ColumnSortAsVersionNumberProperty, value);
        }

        public static bool GetColumnSortAsVersionNumber(GridViewColumn Element)
        {
            return (bool)Element.GetValue(ColumnSortAsVersionNumberProperty);
        }


        #endregion

        #region ColumnSortState

        /// <summary>
        /// Current sort direction on a header, or null when it is not the sorted column; the click
        /// handler sets and reads it.
        /// </summary>
        public static readonly DependencyProperty ColumnSortStateProperty = DependencyProperty.RegisterAttached("ColumnSortState", typeof(ListSortDirection?), typeof(ListViewAPs), new FrameworkPropertyMetadata(null));

        public static void SetColumnSortState(GridViewColumnHeader Element, ListSortDirection? value)
        {
            Element.SetValue(ColumnSortStateProperty, value);
        }

        public static ListSortDirection? GetColumnSortState(GridViewColumnHeader Element)
        {
            return (ListSortDirection?)Element.GetValue(ColumnSortStateProperty);
        }


        #endregion

        #endregion

        #region SharedScrollGroup

        /// <summary>
        /// Name of a scroll group; list views that share a non-empty name follow each other's
        /// vertical scrolling.
        /// </summary>
        public static readonly DependencyProperty SharedScrollGroupProperty = DependencyProperty.RegisterAttached("SharedScrollGroup", typeof(string), typeof(ListViewAPs), new FrameworkPropertyMetadata(string.Empty, SharedScrollGroup_Changed));
        /// <summary>
        /// Maps each group name to weak references to its list views, so group membership does not
        /// keep a list view alive; dead entries are pruned when the group syncs.
        /// </summary>
        private static Dictionary<string, IList<WeakReference>> SharedScrollGroups = new Dictionary<string, IList<WeakReference>>();

        public static void SetSharedScrollGroup(ListView Element, string value)
        {
            Element.SetValue(SharedScrollGroupProperty, value);
        }

        public static string GetSharedScrollGroup(ListView Element)
        {
            return (string)Element.GetValue(SharedScrollGroupProperty);
        }

        /// <summary>
        /// Joining waits for Loaded because the ScrollViewer is found inside the control's
        /// template; an empty name adds no handler.
        /// </summary>
        private static void SharedScrollGroup_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListView TheListView = d as ListView;
            if (null == TheListView)
                throw new ArgumentNullException();

            // NewValue
            if (!string.IsNullOrEmpty(e.NewValue as string))
            {

                TheListView.Loaded += SharedScrollGroup_TheListView_Loaded;
            }
        }

        private static void SharedScrollGroup_TheListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView TheListView = sender as ListView;
            if (null == TheListView)
                return;

            string SharedScrollGroup_Name = GetSharedScrollGroup(TheListView);
            if (string.IsNullOrEmpty(SharedScrollGroup_Name))
                return;

            IList<WeakReference> SharedScrollGroup_Collection;
            // Groups are created on first use, the first time a member with that name loads.
            if (SharedScrollGroups.ContainsKey(SharedScrollGroup_Name))
            {
                SharedScrollGroup_Collection = SharedScrollGroups[SharedScrollGroup_Name];
            }
            else
            {
                SharedScrollGroup_Collection = new List<WeakReference>();
                SharedScrollGroups[SharedScrollGroup_Name] = SharedScrollGroup_Collection;
            }

            // The first ScrollViewer found below the ListView is the one whose ScrollChanged
            // drives the group.
            ScrollViewer TheScrollViewer = VisualTreeHelpers.DepthFirstFindDescendantOfType<ScrollViewer>(TheListView);

            SharedScrollGroup_Collection.Add(new WeakReference(TheListView));

            TheScrollViewer.ScrollChanged += SharedScrollGroup_TheScrollViewer_ScrollChanged;
        }

        /// <summary>
        /// Static flag shared by all groups; while it is set, ScrollChanged events are ignored, so
        /// offsets pushed to other members during the loop do not start a nested sync.
        /// </summary>
        private static bool SharedScrollGroup_IsUpdating = false;

        private static void SharedScrollGroup_TheScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Avoid Loops
            if (SharedScrollGroup_IsUpdating)
                return;

            // Didn't Change Vertically
            if (0 == e.VerticalChange)
                return;

            // Should Only Be Here If Imbedded Visual Tree
            ScrollViewer TheScrollViewer = sender as ScrollViewer;
            if (null == TheScrollViewer)
                return;

            // The handler is attached to the ScrollViewer, so the owning ListView is found by
            // walking up the tree to read its group name.
            ListView TheListView = VisualTreeHelpers.FindAncestor<ListView>(TheScrollViewer);
            if (null == TheListView)
                return;

            string SharedScrollGroup_Name = GetSharedScrollGroup(TheListView);
            if (string.IsNullOrEmpty(SharedScrollGroup_Name))
                return;

            // We're Updating
            SharedScrollGroup_IsUpdating = true;

            // Sync Up The ScrollViewers
            IList<WeakReference> SharedScrollGroup_Collection = SharedScrollGroups[SharedScrollGroup_Name];

            // An index loop is used because dead references are removed in place, and after a
            // RemoveAt the index stays put. Example: with entries A, dead, C and A scrolled to
            // 120, A is skipped, the dead entry is removed and C is scrolled to 120.
            int CollectionIndex = 0;
            while (CollectionIndex < SharedScrollGroup_Collection.Count)
            {
                ListView TestListView = SharedScrollGroup_Collection[CollectionIndex].Target as ListView;
                if (null == TestListView)
                {
                    // WeakReference Is Dead
                    SharedScrollGroup_Collection.RemoveAt(CollectionIndex);
                    continue;
                }

                if (ReferenceEquals(TestListView, TheListView))
                {
                    CollectionIndex++;
                    continue;
                }

                ScrollViewer TestScrollViewer = VisualTreeHelpers.DepthFirstFindDescendantOfType<ScrollViewer>(TestListView);

                // Push Update To Others
                TestScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);

                
                CollectionIndex++;
            }

            // We're Done Updating
            SharedScrollGroup_IsUpdating = false;
        }



        #endregion

        #region VerticalScrollValue

        /// <summary>
        /// Static guard shared by every ListView that uses VerticalScrollValue; it marks updates
        /// made by this code so the property callback and the ScrollChanged handler do not feed
        /// each other.
        /// </summary>
        private static bool VerticalScrollValue_IsUpdating = false;

        /// <summary>
        /// Two-way view of the vertical scroll offset. Null means off. A change from null to a
        /// number hooks ScrollChanged, a change from one number to another scrolls the control, and
        /// a change from a number to null unhooks.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollValueProperty = DependencyProperty.RegisterAttached("VerticalScrollValue", typeof(double?), typeof(ListViewAPs), new FrameworkPropertyMetadata(null, VerticalScrollValue_Changed));

        public static void SetVerticalScrollValue(ListView Element, double? value)
        {
            Element.SetValue(VerticalScrollValueProperty, value);
        }

        public static double? GetVerticalScrollValue(ListView Element)
        {
            return (double?)Element.GetValue(VerticalScrollValueProperty);
        }

        private static void VerticalScrollValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Exit Gate.
            ListView TheListView = d as ListView;
            if (null == TheListView)
                throw new ArgumentNullException();

            double? oldValue = e.OldValue as double?;
            double? newValue = e.NewValue as double?;

            // The ScrollViewer exists only after the template is applied, so a control that has
            // not loaded yet hooks on its Loaded event.
            if (!oldValue.HasValue && newValue.HasValue)
            {
                if (TheListView.IsLoaded)
                {
                    VerticalScrollValue_HookUpEvents(TheListView);
                }
                else
                {
                    TheListView.Loaded += VerticalScrollValue_TheListView_Loaded;
                }
            }
            else if (oldValue.HasValue && newValue.HasValue)
            {
                // A change made by TheScrollViewer_ScrollChanged already matches the current
                // offset, so it is not sent back to the viewer.
                if (VerticalScrollValue_IsUpdating)
                    return;

                ScrollViewer TheScrollViewer = VisualTreeHelpers.DepthFirstFindDescendantOfType<ScrollViewer>(TheListView);
                if (null == TheScrollViewer)
                    return;

                // The flag is held only around this call; a ScrollChanged raised afterwards writes
                // the viewer's actual offset back into the property.
                VerticalScrollValue_IsUpdating = true;
                TheScrollViewer.ScrollToVerticalOffset(newValue.Value);
                VerticalScrollValue_IsUpdating = false;
            }
            else if (oldValue.HasValue && !newValue.HasValue)
            {
                // If the control never loaded, only the pending Loaded handler has to be removed;
                // otherwise the ScrollChanged handler is detached from its viewer.
                if (TheListView.IsLoaded)
                {
                    ScrollViewer TheScrollViewer = VisualTreeHelpers.DepthFirstFindDescendantOfType<ScrollViewer>(TheListView);
                    if (null == TheScrollViewer)
                        return;

                    TheScrollViewer.ScrollChanged -= TheScrollViewer_ScrollChanged;
                }
                else
                {
                    TheListView.Loaded -= VerticalScrollValue_TheListView_Loaded;
                }
            }

        }

        /// <summary>
        /// Runs once: after hooking, it unsubscribes itself, so a later reload does not add a
        /// second ScrollChanged handler.
        /// </summary>
        private static void VerticalScrollValue_TheListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView TheListView = sender as ListView;
            if (!(sender is ListView))
                throw new ArgumentNullException();

            VerticalScrollValue_HookUpEvents(TheListView);
            TheListView.Loaded -= VerticalScrollValue_TheListView_Loaded;
        }

        /// <summary>
        /// Needs an applied template; a ListView with no ScrollViewer below it raises
        /// ArgumentException.
        /// </summary>
        private static void VerticalScrollValue_HookUpEvents(ListView TheListView)
        {
            ScrollViewer TheScrollViewer = VisualTreeHelpers.DepthFirstFindDescendantOfType<ScrollViewer>(TheListView);
            if (null == TheScrollViewer)
                throw new ArgumentException();

            TheScrollViewer.ScrollChanged += TheScrollViewer_ScrollChanged;
        }

        /// <summary>
        /// Copies the viewer's current vertical offset into VerticalScrollValue. It sets the flag
        /// so that the property callback does not scroll the viewer back.
        /// </summary>
        private static void TheScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (VerticalScrollValue_IsUpdating)
                return;

            // Should Only Be Here If Imbedded Visual Tree
            ScrollViewer TheScrollViewer = sender as ScrollViewer;
            if (!(sender is ScrollViewer))
                throw new ArgumentException();

            ListView TheListView = VisualTreeHelpers.FindAncestor<ListView>(TheScrollViewer);
            if (null == TheListView)
                return;

            VerticalScrollValue_IsUpdating = true;
            SetVerticalScrollValue(TheListView, e.VerticalOffset);
            VerticalScrollValue_IsUpdating = false;
        }


        #endregion
    }
}
