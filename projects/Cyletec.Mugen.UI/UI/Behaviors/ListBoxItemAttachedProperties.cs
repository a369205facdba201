using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Cyletec.Mugen.UI.Behaviors
{
    /// <summary>
    /// Defnitions of Attached Properties that extend <see cref="ListBoxItem"/>
    /// Functionalities.
    /// </summary>
    public static class ListBoxItemAttachedProperties
    {
        /// <summary>
        /// Dependency Property that operates the turn on/off state of FadeIn animation
        /// </summary>
        public static readonly DependencyProperty FadeInProperty = 
            DependencyProperty.RegisterAttached(
                "FadeIn",
                typeof(bool),
                typeof(ListBoxItemAttachedProperties),
                new UIPropertyMetadata(false, OnFadeInChanged)
            );

        /// <summary>
        /// The per-item stagger delay is a quarter of the animation length: 0.25 * 300 = 75 ms.
        /// </summary>
        private const Int32 AnimationOffset = (Int32)(0.25*300);

        private const Int32 AnimationLength = 300;

        /// <summary>
        /// Return boolean value indicating whether the ListBoxItem has this attached property.
        /// </summary>
        /// <param name="lbi">Target listboxitemof intereset</param>
        /// <returns>Whether the ListBoxItem has this attached property.</returns>
        public static Boolean GetFadeIn(ListBoxItem lbi)
        {
            return (Boolean)lbi.GetValue(FadeInProperty);
        }

        /// <summary>
        /// Set the boolean value of this attached property.
        /// </summary>
        /// <param name="lbi">Target listboxitemof intereset</param>
        /// <param name="value">Boolean value of this attached property.</param>
        public static void SetFadeIn(ListBoxItem lbi, Boolean value)
        {
            lbi.SetValue(FadeInProperty, value);
        }

        private static void OnFadeInChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Guards against a value that is not a bool, so the cast below cannot throw.
            if (e.NewValue is bool == false)
                return;

            // Only switching to true starts the animation; setting false leaves the item as it is.
            if ((Boolean)e.NewValue)
            {
                var item = depObj as ListBoxItem;
                item.Opacity = 0;
                item.RenderTransform = new TranslateTransform();
                // The item slides in along X from 25 units (6.25 * 4) to 0 over 300 ms.
                var stateAnimation = new DoubleAnimation(
                    6.25 * 4,
                    0,
                    new Duration(TimeSpan.FromMilliseconds(300))
                );

                var opacityAnimation = new DoubleAnimation(
                    0,
                    1,
                    new Duration(TimeSpan.FromMilliseconds(AnimationLength))
                );

                // The nearest ListBox ancestor gives the item's index. An item outside a ListBox
                // leaves this null and throws below.
                var index =
                    System.Windows.Interactivity.DependencyObjectHelper.GetSelfAndAncestors(item)
                    .FirstOrDefault(d => d is ListBox) as ListBox;
                var offset = index.ItemContainerGenerator.IndexFromContainer(item);

                // Delay grows with index: item 0 starts at once, item 4 at 300 ms.
                // IndexFromContainer returns -1 for an item not yet generated, which gives a
                // negative begin time.
                stateAnimation.BeginTime = TimeSpan.FromMilliseconds(
                    offset * AnimationOffset
                );

                opacityAnimation.BeginTime = TimeSpan.FromMilliseconds(
                    offset * AnimationOffset
                );

                item.RenderTransform.BeginAnimation(
                    TranslateTransform.XProperty,
                    stateAnimation.GetAsFrozen() as AnimationTimeline
                );

                item.BeginAnimation(
                    UIElement.OpacityProperty,
                    opacityAnimation.GetAsFrozen() as AnimationTimeline
                );
            }
        }
    }
}
