/*
 * Detaches a CollectionView from its source collection's CollectionChanged event. Reflection finds
 * the view's non-public OnCollectionChanged(object, NotifyCollectionChangedEventArgs) method, and
 * a delegate to it is unsubscribed from the event.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Data;

namespace Cyletec.Mugen
{
    public static class CollectionViewExtensions
    {
        public static void Dispose(this CollectionView collectionView)
        {
            // Any failure here, such as the method not being found, is swallowed, and the view
            // stays attached.
            try
            {
                INotifyCollectionChanged sourceCollection = collectionView.SourceCollection as INotifyCollectionChanged;
                // A source that raises no change notifications has nothing to detach.
                if (sourceCollection == null)
                {
                    return;
                }
                MethodInfo method = collectionView.GetType().GetMethod(
                    "OnCollectionChanged",
                    BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new Type[] { typeof(object), typeof(NotifyCollectionChangedEventArgs) }, null);
                // Delegates compare equal when they share the same target and method, so removing
                // this new delegate removes the subscription the view made earlier.
                NotifyCollectionChangedEventHandler handler = (NotifyCollectionChangedEventHandler)Delegate.CreateDelegate(typeof(NotifyCollectionChangedEventHandler), collectionView, method);
                sourceCollection.CollectionChanged -= handler;
            }
            catch
            {
            }
        }
    }
}
