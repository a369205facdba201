/*
 * Pages the welcome screen's module buttons sideways: it fits as many fixed-width buttons per page
 * as the width allows, adds one dot per page, and slides the strip with an animated translate
 * transform when the dot selection changes. Previous and next buttons step that selection. Each
 * resize redoes the layout and returns to the first page.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class implements the control for the welcome screen view.
    /// </summary>
    public partial class WelcomeControl
    {
        /// <summary>
        /// Width given to each module button; page width and slide offsets are multiples of it.
        /// </summary>
        private const int ButtonWidth = 440;
        private int _itemsPerPage;
        private int _pageCount;

        /// <summary>
        /// The instance of the <see cref="WelcomeControl"/>.
        /// </summary>
        public WelcomeControl()
        {
            InitializeComponent();
            LayoutControls();
            SizeChanged += OnSizeChanged;
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            LayoutControls();
        }

        private void LayoutControls()
        {
            var scrollWidth = (ActualWidth - 50 - 32);
            // At least one item per page, even when too narrow. Example: an actual width of 1400
            // leaves 1318, which gives 2 items per page; with 5 modules that makes 3 pages.
            var itemsPerPage = Math.Max(1, (int)(scrollWidth/ButtonWidth));
            // Capped at the module count so the column is never wider than the buttons.
            _itemsPerPage = Math.Min(itemsPerPage, ModulesControl.Items.Count);
            _pageCount = (int)Math.Ceiling(((double)ModulesControl.Items.Count)/_itemsPerPage);

            DotsControl.Items.Clear();

            for (int x = 0; x < _pageCount; x ++)
            {
                DotsControl.Items.Add(x);
            }

            DotsControl.SelectedIndex = 0;

            ModulesColumn.Width = new System.Windows.GridLength(_itemsPerPage*ButtonWidth);

            if (_pageCount == 1)
            {
                NextButton.Visibility = Visibility.Collapsed;
                PreviousButton.Visibility = Visibility.Collapsed;
                DotsControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                NextButton.Visibility = Visibility.Visible;
                PreviousButton.Visibility = Visibility.Visible;
                DotsControl.Visibility = Visibility.Visible;
            }
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Slides from the current offset to the selected page's offset; for example, page 2 at
            // 2 items per page ends at -1760.
            var animation = new DoubleAnimation
            {
                From = TranslateTransform.X,
                To = -DotsControl.SelectedIndex * _itemsPerPage * ButtonWidth,
                Duration = new Duration(TimeSpan.FromMilliseconds(250))
            };

            TranslateTransform.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, animation);

            // Each button is enabled only when a page exists in its direction, so stepping stays
            // within the dots.
            PreviousButton.IsEnabled = DotsControl.SelectedIndex > 0;
            NextButton.IsEnabled = DotsControl.SelectedIndex < _pageCount - 1;
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnPreviousButtonClick(object sender, RoutedEventArgs e)
        {
            DotsControl.SelectedIndex--;
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            DotsControl.SelectedIndex++;
        }
    }
}
