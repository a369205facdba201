/*
 * Pages a horizontal row of fixed-width module buttons, 440 units each. LayoutControls works out
 * how many buttons fit, makes one dot per page and hides the navigation when a single page holds
 * everything; it runs at construction and again on every size change. Choosing a dot, directly or
 * through the previous and next buttons, makes OnSelectionChanged slide the row with an animated
 * translate.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Cyletec.Mugen.Util;
using Cyletec.NDI.Common;
using Cyletec.NDI.Installer.Model;
using Cyletec.NDI.Installer.Modules;
using Cyletec.NDI.ManifestXml;

namespace Cyletec.Mugen
{
    public partial class WelcomeControl : UserControl
    {
        private const int ButtonWidth = 440;
        private int _itemsPerPage;
        private int _pageCount;

        public WelcomeControl()
        {
            InitializeComponent();
            LayoutControls();
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            LayoutControls();
        }

        private void LayoutControls()
        {
            // Subtracts 50 plus two 16-unit margins before dividing, and truncates the result; for
            // example a width of 1000 gives (1000 - 82) / 440 = 2.08, so 2 per page.
            _itemsPerPage = (int)((ActualWidth - 50 - (2 * 16)) / ButtonWidth);
            // Capped at the item count so the column is never wider than the items need.
            _itemsPerPage = Math.Min(_itemsPerPage, ModulesControl.Items.Count);

            // For example 5 items at 2 per page gives Ceiling(2.5) = 3 pages, with one dot each.
            _pageCount = (int)Math.Ceiling((double)ModulesControl.Items.Count / _itemsPerPage);

            this.DotsControl.Items.Clear();

            for (int i = 0; i < _pageCount; i++)
            {
                DotsControl.Items.Add(i);
            }

            // Every relayout returns to the first page, because the old page index may not exist
            // under the new page count.
            DotsControl.SelectedIndex = 0;

            // Sizing the column to whole pages leaves only the items of the current page visible.
            this.ModulesColumn.Width = new GridLength(_itemsPerPage * ButtonWidth);

            if (_pageCount == 1)
            {
                NextButton.Visibility           =
                PreviousButton.Visibility       =
                DotsControl.Visibility          = Visibility.Collapsed;
            }
            else
            {
                NextButton.Visibility           =
                PreviousButton.Visibility       =
                DotsControl.Visibility          = Visibility.Visible;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The target offset is the selected page times one page width, for example page 2 at 2
            // per page is -2 * 2 * 440 = -1760. The animation starts from the current X, so a
            // slide that is interrupted carries on smoothly.
            var animation = new DoubleAnimation(this.TranslateTransform.X,
                -DotsControl.SelectedIndex * _itemsPerPage * ButtonWidth,
                new Duration(TimeSpan.FromMilliseconds(250)));

            TranslateTransform.BeginAnimation(TranslateTransform.XProperty, animation);

            // Disabling the buttons at either end keeps the ++ and -- in the handlers inside the
            // valid page range.
            PreviousButton.IsEnabled = DotsControl.SelectedIndex > 0;
            NextButton.IsEnabled = DotsControl.SelectedIndex < _pageCount - 1;
        }

        private void OnPreviousButtonClick(object sender, RoutedEventArgs e)
        {
            // Changing the index raises the selection change, and OnSelectionChanged then does the
            // slide.
            DotsControl.SelectedIndex--;
        }

        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            DotsControl.SelectedIndex++;
        }
    }
}
