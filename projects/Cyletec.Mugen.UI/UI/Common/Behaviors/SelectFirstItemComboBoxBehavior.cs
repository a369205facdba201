/*
 * Selects a ComboBox's first item each time its Items collection changes while non-empty.
 * OnAttached subscribes to the Items change notifications and OnDetaching removes the same
 * handler. Every add, remove or reset therefore moves the selection back to item zero, replacing
 * any earlier choice.
 */
using System;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Linq;
using System.Collections.Specialized;

namespace Cyletec.Mugen.UI.Common.Behaviors
{
    /// <summary>
    /// A behaviour that makes the fist item the selected item after combobox is
    /// populated.
    /// </summary>
    public class SelectFirstItemComboBoxBehavior : Behavior<ComboBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            ((INotifyCollectionChanged)this.AssociatedObject.Items)
            .CollectionChanged += HandleCollectionChanged;

        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            ((INotifyCollectionChanged)this.AssociatedObject.Items)
            .CollectionChanged -= HandleCollectionChanged;
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.AssociatedObject.Items.Count >= 1)
            {
                this.AssociatedObject.SelectedItem = this.AssociatedObject.Items.Cast<Object>().First();
            }
        }
    }
}
