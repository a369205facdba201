/*
 * Hosts a package selection layout whose outer grid columns 0 and 4 hold a filter pane and an
 * installation pane, resized by two splitters. While a splitter is dragged, the column's actual
 * width is copied into the view model, and on release a pane narrowed to 5 pixels or less is
 * hidden, with its width reset to 200 after 750 ms. On unload the control records its bindings and
 * clears them all, and on the next load it reapplies them. A button's context menu is opened below
 * the button using the control's data context.
 */
using Cyletec.Mugen;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Cyletec.Mugen.controls
{
    /// <summary>
    /// Interaction logic for PackageSelectionControl.xaml
    /// </summary>
    public partial class PackageSelectionControl : UserControl
    {
        public PackageSelectionControl()
        {
            InitializeComponent();
            Unloaded += PackageSelectionControl_Unloaded;
            Loaded += PackageSelectionControl_Loaded;
        }

        /// <summary>
        /// Holds each property and binding pair found on unload, so that Loaded can reapply it to
        /// the same property.
        /// </summary>
        private readonly List<KeyValuePair<DependencyProperty, BindingBase>> _clearedBindings = new List<KeyValuePair<DependencyProperty, BindingBase>>();

        /// <summary>
        /// Restores the bindings cleared on unload when the control is shown again.
        /// </summary>
        private void PackageSelectionControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var pair in _clearedBindings)
                BindingOperations.SetBinding(this, pair.Key, pair.Value);
            // Emptying the list keeps a later load that had no unload before it from applying the
            // same bindings a second time.
            _clearedBindings.Clear();
        }

        private void PackageSelectionControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only locally set properties are enumerated, and those that carry a binding are
            // recorded before ClearAllBindings removes every binding on this control.
            _clearedBindings.Clear();
            var enumerator = GetLocalValueEnumerator();
            while (enumerator.MoveNext())
            {
                var binding = BindingOperations.GetBindingBase(this, enumerator.Current.Property);
                if (binding != null)
                    _clearedBindings.Add(new KeyValuePair<DependencyProperty, BindingBase>(enumerator.Current.Property, binding));
            }
            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// A context menu opens in its own popup outside the visual tree, so the data context is
        /// copied onto it for its bindings to resolve against the same view model.
        /// </summary>
        private void OnOtherActionsButtonClick(object sender, RoutedEventArgs e)
        {
            ((Button)sender).ContextMenu.DataContext = DataContext;
            ((Button)sender).ContextMenu.PlacementTarget = (Button)sender;
            ((Button)sender).ContextMenu.Placement = PlacementMode.Bottom;
            ((Button)sender).ContextMenu.IsOpen = true;
        }

        private void RightSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // After the width is stored, the column goes back to Auto so that its content sizes it
            // instead of the fixed width the splitter left behind.
            ViewModel.InstallationViewWidth = _mainGrid.ColumnDefinitions[4].ActualWidth;
            _mainGrid.ColumnDefinitions[4].Width = GridLength.Auto;

            // For example, a pane released at 3 pixels gets width 0 and is hidden, and 750 ms
            // later the stored width becomes 200, so the pane comes back at that width the next
            // time it is shown.
            if (ViewModel.InstallationViewWidth <= 5)
            {
                ViewModel.InstallationViewWidth = 0d;
                ViewModel.IsInstallationViewVisible = false;
                var delayedTaskScheduler = Task.Delay(750);
                // The continuation runs on the captured UI context, which is needed for it to
                // touch the grid's columns.
                delayedTaskScheduler.ContinueWith(t =>
                {
                    ViewModel.InstallationViewWidth = 200d;
                    _mainGrid.ColumnDefinitions[4].Width = GridLength.Auto;

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Does the same as the right splitter, but for the filter pane in column 0.
        /// </summary>
        private void LeftSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ViewModel.FilterViewWidth = _mainGrid.ColumnDefinitions[0].ActualWidth;
            _mainGrid.ColumnDefinitions[0].Width = GridLength.Auto;

            if (ViewModel.FilterViewWidth <= 5)
            {
                ViewModel.FilterViewWidth = 0d;
                ((AdvancedSelectionViewModel)DataContext).IsFilterViewVisible = false;

                var delayedTaskScheduler = Task.Delay(750);
                delayedTaskScheduler.ContinueWith(t =>
                {
                    ViewModel.FilterViewWidth = 200d;
                    _mainGrid.ColumnDefinitions[0].Width = GridLength.Auto;

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Runs on each drag step, so the view model follows the column width during the drag and
        /// not just once it ends.
        /// </summary>
        private void RightSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ViewModel.InstallationViewWidth = _mainGrid.ColumnDefinitions[4].ActualWidth;
        }

        private void LeftSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ViewModel.FilterViewWidth = _mainGrid.ColumnDefinitions[0].ActualWidth;
        }

        /// <summary>
        /// The cast uses as, so this is null when the data context holds some other type.
        /// </summary>
        private AdvancedSelectionViewModel ViewModel { get { return DataContext as AdvancedSelectionViewModel; } }
    }
}
