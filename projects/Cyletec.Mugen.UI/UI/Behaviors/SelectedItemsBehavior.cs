/*
 * Keeps a ListBox's selection and a bound IList in step in both directions. The SelectedItems
 * property is read and written on the behavior itself. User selection changes flow through
 * OnSelectionChanged into the list. When the list raises change notifications,
 * OnSelectedItemsCollectionChanged pushes its changes back into ListBox.SelectedItems. Unloaded
 * unhooks everything through CleanUp, Loaded rehooks it, and replacing the list moves the
 * subscription to the new one.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Cyletec.Mugen.UI.Behaviors 
{
    public class SelectedItemsBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Set once CleanUp has unhooked the handlers. Loaded checks it to rehook only after a
        /// cleanup, and the property callback checks it so a new list is not hooked while unloaded.
        /// </summary>
        private bool _isCleanedUp;

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItems",
                typeof(IList),
                typeof(SelectedItemsBehavior),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSelectedItemsPropertyChanged))
            );

        private static void OnSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as SelectedItemsBehavior;
            if (behavior == null || behavior.AssociatedObject == null || behavior._isCleanedUp)
            {
                return;
            }

            // Only the old list is unhooked here; AttachCollection reads the new value, hooks it
            // and selects its items.
            var oldItems = e.OldValue as INotifyCollectionChanged;
            if (oldItems != null)
            {
                oldItems.CollectionChanged -= behavior.OnSelectedItemsCollectionChanged;
            }

            behavior.AttachCollection();
        }

        public static void SetSelectedItems(DependencyObject element, IList value)
        {
            element.SetValue(SelectedItemsProperty, value);
        }


        public static IList GetSelectedItems(DependencyObject element)
        {
            return (IList)element.GetValue(SelectedItemsProperty);
        }
        
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.Loaded += this.AssociatedObject_Loaded;
            this.AssociatedObject.Unloaded += this.AssociatedObject_Unloaded;
            this.AssociatedObject.SelectionChanged += this.OnSelectionChanged;
            // The bound list is read here and again whenever it is replaced; a null value is
            // skipped until the binding supplies a list.
            this.AttachCollection();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.AssociatedObject.Items.Count == 0)
                return;

            var selectedItems = GetSelectedItems(this);
            // SelectionChanged is a routed event, so the OriginalSource test ignores changes
            // bubbling up from nested selectors inside item templates.
            if (selectedItems == null || e.OriginalSource != this.AssociatedObject)
                return;

            // The Contains check keeps duplicates out of the bound list. Adding here raises the
            // list's own change event, whose handler skips items the ListBox already has selected.
            foreach (var item in e.AddedItems)
            {
                if (!selectedItems.Contains(item))
                {
                    selectedItems.Add(item);
                }
            }

            foreach (var item in e.RemovedItems)
            {
                selectedItems.Remove(item);
            }
        }

        /// <summary>
        /// Unloaded also triggers cleanup. Loading the same ListBox again reconnects the events.
        /// </summary>
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CleanUp();
        }

        /// <summary>
        /// The first Loaded after OnAttached returns early because the handlers are already wired.
        /// Loaded itself is never removed by CleanUp, so it survives each unload until OnDetaching.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._isCleanedUp)
            {
                return;
            }

            this._isCleanedUp = false;
            this.AssociatedObject.Unloaded += this.AssociatedObject_Unloaded;
            this.AssociatedObject.SelectionChanged += this.OnSelectionChanged;
            this.AttachCollection();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
            this.CleanUp();
        }

        private void CleanUp()
        {
            if (this._isCleanedUp)
            {
                return;
            }

            this._isCleanedUp = true;
            this.AssociatedObject.Unloaded -= this.AssociatedObject_Unloaded;
            this.AssociatedObject.SelectionChanged -= this.OnSelectionChanged;

            var selectedItems = GetSelectedItems(this) as INotifyCollectionChanged;

            if (selectedItems != null)
            {
                selectedItems.CollectionChanged -= this.OnSelectedItemsCollectionChanged;
            }
        }

        /// <summary>
        /// Subscribes when the list supports change notification, then selects every list item not
        /// already selected. ListBox selections missing from the list are kept.
        /// </summary>
        private void AttachCollection()
        {
            var selectedItems = GetSelectedItems(this) as INotifyCollectionChanged;

            if (selectedItems != null)
            {
                selectedItems.CollectionChanged += this.OnSelectedItemsCollectionChanged;
            }

            var items = GetSelectedItems(this);
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                if (!this.AssociatedObject.SelectedItems.Contains(item))
                {
                    this.AssociatedObject.SelectedItems.Add(item);
                }
            }
        }

        private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes raised off the UI thread are reposted to the application dispatcher with the
            // same arguments, because ListBox.SelectedItems belongs to that thread.
            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                Application.Current.Dispatcher.InvokeAsync(() => OnSelectedItemsCollectionChanged(sender, e));
                return;
            }

            // Only Add, Remove and Reset are mirrored into the ListBox.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (!this.AssociatedObject.SelectedItems.Contains(item))
                    {
                        this.AssociatedObject.SelectedItems.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    this.AssociatedObject.SelectedItems.Remove(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // On Reset the whole ListBox selection is cleared instead of being rebuilt from
                // the list's contents.
                this.AssociatedObject.SelectedItems.Clear();
            }
        }
    }
}
