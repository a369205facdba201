/*
 * Attached property that hides a ContentControl whenever its Content is not a non-empty string.
 * Setting it to true applies the rule at once. It then subscribes a PropertyChangeNotifier on the
 * Content property so that later content changes rerun the same check. The shared handler accepts
 * either the control itself or the notifier as sender, and in the notifier case it reads the
 * control from PropertySource.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen.UI.Common.Helpers
{
    public static class ContentControlAPs
    {
        /// <summary>
        /// The default is false, so the behaviour starts only when a change to true reaches the
        /// callback.
        /// </summary>
        public static readonly DependencyProperty HideWhenContentIsEmptyStringProperty =
            DependencyProperty.RegisterAttached("HideWhenContentIsEmptyString", typeof(bool), typeof(ContentControlAPs),
            new FrameworkPropertyMetadata(false, HideWhenContentIsEmptyString_Changed));

        public static void SetHideWhenContentIsEmptyString(ContentControl Element, bool value)
        {
            Element.SetValue(HideWhenContentIsEmptyStringProperty, value);
        }
        public static bool GetHideWhenContentIsEmptyString(ContentControl Element)
        {
            return (bool)Element.GetValue(HideWhenContentIsEmptyStringProperty);
        }

        private static void HideWhenContentIsEmptyString_Changed(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var theContentControl = d as ContentControl;

            if (theContentControl == null) return;

            // Only the false-to-true transition subscribes; assigning true again does not rerun
            // the callback because the value is unchanged.
            if (((bool)e.OldValue) == false && ((bool)e.NewValue) == true)
            {
                // Passing the control with null arguments applies the visibility once for the
                // current content before any change event arrives.
                HideWhenContentIsEmptyString_ContentChanged(theContentControl, null);

                var contentSourcePropertyNotifier = new PropertyChangeNotifier(theContentControl,
                    ContentControl.ContentProperty);

                contentSourcePropertyNotifier.ValueChanged += HideWhenContentIsEmptyString_ContentChanged;

            }
            else
            {
                if (((bool)e.OldValue) == true && ((bool)e.NewValue) == false)
                {
                    throw new NotImplementedException();
                }
            }
        }

        private static void HideWhenContentIsEmptyString_ContentChanged(object sender, EventArgs e)
        {
            if (sender == null) return;

            // The sender is the control on the initial call and the notifier on later content
            // changes.
            var theContentControl = sender as ContentControl;
            if (theContentControl == null)
            {
                var thePropertyChangedNotifier = sender as PropertyChangeNotifier;
                if (thePropertyChangedNotifier != null)
                {
                    theContentControl = thePropertyChangedNotifier.PropertySource as ContentControl;
                    if (theContentControl == null) return;
                }
            }

            // Non-string content, such as a UI element, also fails the as-cast and hides the
            // control; Hidden still reserves its layout space.
            if (String.IsNullOrEmpty(theContentControl.Content as String))
            {
                theContentControl.Visibility = Visibility.Hidden;
            }
            else
            {
                theContentControl.Visibility = Visibility.Visible;
            }
        }
    }
}
