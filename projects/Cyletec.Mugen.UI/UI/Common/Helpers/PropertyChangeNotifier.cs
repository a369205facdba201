using System;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.UI.Common.Helpers
{
    /// <summary>
    /// Raises <see cref="ValueChanged"/> whenever a dependency property of an object changes
    /// (named by ContentControlAPs, which had no copy of it). A one-way binding from the watched
    /// property to <see cref="ValueProperty"/> carries the changes; the source is held weakly.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        private readonly WeakReference _propertySource;

        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            if (propertySource == null)
                throw new ArgumentNullException(nameof(propertySource));
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            _propertySource = new WeakReference(propertySource);
            var binding = new Binding { Path = new PropertyPath(property), Mode = BindingMode.OneWay, Source = propertySource };
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        /// <summary>The watched object, or null once it has been collected.</summary>
        public DependencyObject PropertySource => _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object),
            typeof(PropertyChangeNotifier), new FrameworkPropertyMetadata(null, OnValuePropertyChanged));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler ValueChanged;

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangeNotifier)d;
            notifier.ValueChanged?.Invoke(notifier, EventArgs.Empty);
        }

        public void Dispose()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }
    }
}
