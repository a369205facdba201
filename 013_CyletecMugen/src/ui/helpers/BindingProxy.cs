/*
 * Holds one object in a Freezable dependency property, so a value bound into Data can be read by
 * other bindings through this instance.
 */
using System.Windows;

namespace Cyletec.Mugen.ui.helpers
{
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable calls this to make blank copies when cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        public static readonly DependencyProperty DataProperty = DependencyProperty.RegisterAttached(
            "Data", typeof(object), typeof(BindingProxy), new FrameworkPropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
