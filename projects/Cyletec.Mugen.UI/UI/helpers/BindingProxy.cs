using System.Windows;

namespace Cyletec.Mugen.ui.helpers
{
    #region _Headers_
    /// <summary>
    /// Provides binding proxy (work-around) solution for context indirect binding challenge.
    /// </summary>
    /// <remarks>
    /// Source: http://stackoverflow.com/questions/24764867/elementname-binding-against-contextmenu-doesnt-work
    /// </remarks>
    #endregion
    public class BindingProxy : Freezable
    {
        // Methods
        protected override Freezable CreateInstanceCore()
        {
            // Freezable needs this factory to clone the proxy.
            return new BindingProxy();
        }

        // Properties
        #region _Data_
        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.RegisterAttached("Data",
            typeof(object), typeof(BindingProxy), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the source windows data context (passed as reference).
        /// </summary>
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        #endregion
    }
}
