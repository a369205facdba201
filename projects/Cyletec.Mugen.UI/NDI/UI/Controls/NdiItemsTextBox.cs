/*
 * A tag-style entry control that adds text typed in a templated search box to the SelectedItems
 * list. Text is added on Enter, on Tab, from the search button, or on losing focus when
 * AddEntryOnLostFocus is set. Backspace in an empty box pulls the last entry back into the box for
 * editing. Each entry's template carries a remove button; since these only exist once containers
 * are generated, the control waits for the generator to finish and wires new buttons on the next
 * layout pass. OnApplyTemplate must run first, as it locates the search box that Text reads and
 * writes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Cyletec.NDI.UI.Controls
{
    public class NdiItemsTextBox : Control
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList<string>), typeof(NdiItemsTextBox), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ShowSearchButtonProperty =
            DependencyProperty.Register("ShowSearchButton", typeof(bool), typeof(NdiItemsTextBox), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(NdiItemsTextBox), new UIPropertyMetadata(new CornerRadius(5)));

        public static readonly DependencyProperty AddEntryOnLostFocusProperty =
            DependencyProperty.Register("AddEntryOnLostFocus", typeof(bool), typeof(NdiItemsTextBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnAddEntryOnLostFocusChanged));

        static NdiItemsTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NdiItemsTextBox), new FrameworkPropertyMetadata(typeof(NdiItemsTextBox)));
        }

        public NdiItemsTextBox()
        {
            // SetCurrentValue gives each instance its own list without making it a local value, so
            // a binding or style on SelectedItems can still replace it. A list object given as the
            // metadata default would be shared by every instance.
            SetCurrentValue(SelectedItemsProperty, new NDIObservableCollection<string>());
        }

        /// <summary>
        /// Set when the generator reports ContainersGenerated; cleared once the next layout pass
        /// has wired the remove buttons.
        /// </summary>
        private bool _updatePending;
        private const string RemoveButtonName = "PART_RemoveButton";
        private const string ItemsListName = "PART_ItemsList";

        /// <summary>
        /// Records that the LostFocus handler was attached, so SetupLostFocus detaches it before
        /// deciding again and never holds two subscriptions.
        /// </summary>
        private bool _setupForLostFocus;

        /// <summary>
        /// A change made before the template is applied finds no search box; the SetupLostFocus
        /// call in OnApplyTemplate picks it up later.
        /// </summary>
        private static void OnAddEntryOnLostFocusChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
           ((NdiItemsTextBox)dependencyObject).SetupLostFocus();
        }

        private void SetupLostFocus()
        {
            if (SearchTextBox == null)
            {
                return;
            }

            if (_setupForLostFocus)
            {
                SearchTextBox.LostFocus -= OnSearchTextBoxLostFocus;
            }

            if (AddEntryOnLostFocus)
            {
                SearchTextBox.LostFocus += OnSearchTextBoxLostFocus;
                _setupForLostFocus = true;
            }
        }

        private void OnSearchTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            HandleSubmit();
        }

        /// <summary>
        /// The template must supply PART_SearchTextBox, PART_SearchButton and PART_ItemsList, since
        /// each is dereferenced here without a null check.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            SearchTextBox = GetTemplateChild("PART_SearchTextBox") as TextBox;

            var button = GetTemplateChild("PART_SearchButton") as Button;
            button.Click += OnSearchButtonClick;

            SearchTextBox.PreviewKeyDown += OnSearchBoxPreviewKeyDown;
            ItemsControl.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
            ItemsControl.LayoutUpdated += OnItemsControlLayoutUpdated;

            SetupLostFocus();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focus given to the control itself is passed on to the search box, and the event is
            // marked handled.
            SearchTextBox?.Focus();
            e.Handled = true;
        }

        #region Prop Setters/Getters 

        public IList<string> SelectedItems
        {
            get { return GetValue(SelectedItemsProperty) as IList<string>; }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public bool ShowSearchButton
        {
            get { return (bool)GetValue(ShowSearchButtonProperty); }
            set { SetValue(ShowSearchButtonProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public bool AddEntryOnLostFocus
        {
            get { return (bool)GetValue(AddEntryOnLostFocusProperty); }
            set { SetValue(AddEntryOnLostFocusProperty, value); }
        }

        #endregion

        #region Search Input Handling
        /// <summary>
        /// PreviewKeyDown runs before the TextBox sees the key, so setting Handled keeps Enter from
        /// reaching the box and stops Tab's default traversal.
        /// </summary>
        private void OnSearchBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace recalls an entry only when the box is already empty; otherwise it deletes
            // characters as usual.
            if (e.Key == Key.Back && Text.Length == 0)
            {
                HandleBackspace();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                HandleSubmit();
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                // If Tab submitted text, focus stays in the box for the next entry; with nothing
                // to submit, focus moves on to the next element.
                if (!HandleSubmit())
                {
                    var traversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    SearchTextBox.MoveFocus(traversalRequest);
                }
                e.Handled = true;
            }
        }

        private void OnSearchButtonClick(object sender, RoutedEventArgs e)
        {
            HandleSubmit();
        }

        #endregion

        #region Remove Search Item Logic
        /// <summary>
        /// Buttons whose Click is already handled, so repeated layout passes never subscribe the
        /// same button twice.
        /// </summary>
        private readonly HashSet<Button> _subscribedButtons = new HashSet<Button>();

        private ItemsControl ItemsControl
        {
            // Looked up in the template on every access rather than cached.
            get { return GetTemplateChild(ItemsListName) as ItemsControl; }
        }

        private TextBox SearchTextBox { get; set; }

        /// <summary>Gets or sets the text</summary>
        private string Text
        {
            get { return SearchTextBox.Text; }
            set { SearchTextBox.Text = value; }
        }

        /// <summary>
        /// LayoutUpdated fires often; the pending flag limits the scan of every item index to the
        /// first pass after containers were regenerated.
        /// </summary>
        private void OnItemsControlLayoutUpdated(object sender, System.EventArgs e)
        {
            if (!_updatePending)
            {
                return;
            }

            for (int i = 0; i < ItemsControl.ItemContainerGenerator.Items.Count; i++)
            {
                Button button = GetRemoveButtonAtIndex(i);

                if (!_subscribedButtons.Contains(button))
                {
                    button.Click += OnRemoveButtonClick;
                    _subscribedButtons.Add(button);
                }
            }

            _updatePending = false;
        }

        private Button GetRemoveButtonAtIndex(int index)
        {
            // ApplyTemplate forces the presenter to build its content template so that FindName
            // can find the named button inside it. The index must have a realized container.
            var container = ItemsControl.ItemContainerGenerator.ContainerFromIndex(index) as ContentPresenter;
            container.ApplyTemplate();
            return container.ContentTemplate.FindName(RemoveButtonName, container) as Button;
        }

        private void OnItemContainerGeneratorStatusChanged(object sender, System.EventArgs e)
        {
            // Only flags the work; the buttons are wired in OnItemsControlLayoutUpdated rather
            // than here.
            if (ItemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                _updatePending = true;
            }
        }

        private void OnRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's TemplatedParent is its item container, and that container's generator
            // index is used as the index into SelectedItems. Example: the button on the third
            // shown entry removes SelectedItems[2].
            var container = ((Button) sender).TemplatedParent as ContentPresenter;
            var index = ItemsControl.ItemContainerGenerator.IndexFromContainer(container);
            SelectedItems.RemoveAt(index);

            DestroyRemoveButton(sender as Button);
        }

        private void DestroyRemoveButton(Button removeButton)
        {
            removeButton.Click -= OnRemoveButtonClick;
            _subscribedButtons.Remove(removeButton);
        }

        #endregion

        /// <summary>
        /// Returns true only when non-empty text was added; the Tab handler uses this to decide
        /// whether to move focus. Duplicate entries are not checked and can be added.
        /// </summary>
        private bool HandleSubmit()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                SelectedItems.Add(Text);
                Text = string.Empty;
                return true;
            }

            return false;
        }

        private void HandleBackspace()
        {
            // Example: entries [a, b] with an empty box put b into the box with the caret after
            // it, unsubscribe the last remove button, and leave [a]. The button is fetched before
            // RemoveAt, while its container still exists.
            if (SelectedItems != null && SelectedItems.Count > 0 && string.IsNullOrEmpty(Text))
            {
                Text = SelectedItems.Last();
                SearchTextBox.CaretIndex = Text.Length;

                var removeButton = GetRemoveButtonAtIndex(ItemsControl.Items.Count - 1);
                DestroyRemoveButton(removeButton);
                SelectedItems.RemoveAt(SelectedItems.Count - 1);
            }
        }
    }
}
