// Stand-in for Infralution.Localization.Wpf (CultureManager): the application's UI culture and
// the event raised when it changes.
using System;
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        private static readonly object Sync = new object();
        private static CultureInfo _uiCulture;

        /// <summary>Raised after the UI culture has been changed.</summary>
        public static event EventHandler UICultureChanged;

        /// <summary>
        /// The UI culture of the application. Setting it sets the current thread's UI culture and
        /// the default UI culture of new threads, then raises UICultureChanged if it differs from
        /// the culture before.
        /// </summary>
        public static CultureInfo UICulture
        {
            get
            {
                lock (Sync)
                    return _uiCulture ?? Thread.CurrentThread.CurrentUICulture;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                bool changed;
                lock (Sync)
                {
                    changed = !value.Equals(_uiCulture ?? Thread.CurrentThread.CurrentUICulture);
                    _uiCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                    CultureInfo.DefaultThreadCurrentUICulture = value;
                }
                if (changed)
                    UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
