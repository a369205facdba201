// Stand-in for System.Windows.Interactivity (Behavior<T>): a piece of behaviour that is attached to
// one element, hooks it in OnAttached and unhooks it in OnDetaching.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>The element the behavior is attached to; null while detached.</summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>Attaches to the element and calls OnAttached. A behavior is attached to one element at a time.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject == null)
                return;
            if (!(dependencyObject is T element))
                throw new InvalidOperationException(
                    $"{GetType().Name} can only be attached to a {typeof(T).Name}, not a {dependencyObject.GetType().Name}.");
            AssociatedObject = element;
            OnAttached();
        }

        /// <summary>Calls OnDetaching and lets the element go.</summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
