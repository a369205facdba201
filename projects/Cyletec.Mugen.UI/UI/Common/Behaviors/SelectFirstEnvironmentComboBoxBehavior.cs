using System;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Linq;
using System.Collections.Specialized;

namespace Cyletec.Mugen.UI.Common.Behaviors
{
    /// <summary>
    /// A behaviour that selects the first Non Aggregate environment after the
    /// list is populated.
    /// 
    /// Replaces code in Code Behind
    /// </summary>
    public class SelectFirstEnvironmentComboBoxBehavior : Behavior<ComboBox>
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

        /// <summary>
        /// Runs on every change to Items, not only the first fill, so any add, remove or reset
        /// moves the selection back to the default item.
        /// </summary>
        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.AssociatedObject.Items.Count == 0)
                return;
            // 0th element will always be a Aggregate environment
            // so use 1st element as default
            if (this.AssociatedObject.Items.Count == 1)
            {
                this.AssociatedObject.SelectedItem = this.AssociatedObject.Items.Cast<Object>().First();
                return;
            }
            this.AssociatedObject.SelectedItem = this.AssociatedObject.Items.Cast<Object>().ElementAt(1);
        }
    }
}
