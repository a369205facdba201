/*
 * Keeps a bindable CaretIndex property and the caret of the attached TextBox in step, in both
 * directions. Each selection change in the box copies its caret position into the property. Each
 * change of the property moves the caret if it differs and focuses the box. A value pushed in from
 * a binding therefore places the caret, while the box's own echo finds the caret already there and
 * does not reassign it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Cyletec.NDI.UI.Behaviors
{
    public class TextBoxCaretIndexBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty CaretIndexProperty =
            DependencyProperty.Register("CaretIndex", typeof(int), typeof(TextBoxCaretIndexBehavior), new UIPropertyMetadata(0, OnCaretIndexChanged));

        private static void OnCaretIndexChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The comparison skips the assignment when the change came from OnSelectionChanged,
            // because the caret is already at that index. Focus runs on every change either way.
            if (((TextBoxCaretIndexBehavior)dependencyObject).AssociatedObject.CaretIndex != (int) dependencyPropertyChangedEventArgs.NewValue)
                ((TextBoxCaretIndexBehavior)dependencyObject).AssociatedObject.CaretIndex = (int) dependencyPropertyChangedEventArgs.NewValue;
            ((TextBoxCaretIndexBehavior) dependencyObject).AssociatedObject.Focus();
        }

        public int CaretIndex
        {
            get { return (int)GetValue(CaretIndexProperty); }
            set { SetValue(CaretIndexProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // The subscription lasts only while attached: OnDetaching removes it, so a detached
            // behavior stops tracking the box.
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            CaretIndex = AssociatedObject.CaretIndex;
        }
    }
}
