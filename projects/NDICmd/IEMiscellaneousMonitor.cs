/*
 * Lazily creates one process-wide instance that, on first creation, gives the engine a UI culture
 * if it has none. Later Get calls return that same instance, whatever engine they pass. Dispose
 * clears the engine and writer only once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    // ************************************************************************
    internal sealed class IEMiscellaneousMonitor : IDisposable
    {
        // --------------------------------------------------------------------
        private IInstallerEngine m_engine;
        /// <summary>
        /// Output goes to the console only when stdout is not redirected; otherwise writes are
        /// discarded.
        /// </summary>
        private System.IO.TextWriter m_writer = !Console.IsOutputRedirected ? Console.Out : System.IO.TextWriter.Null;

        // --------------------------------------------------------------------
        private static IEMiscellaneousMonitor s_this;

        // --------------------------------------------------------------------
        private IEMiscellaneousMonitor( IInstallerEngine engine )
        {
            m_engine = engine;

            // A culture already set on the engine is left untouched.
            if( engine.CurrentCulture == null )
            {
                // Prefers the process-wide default UI culture when one has been assigned, else the
                // current thread's UI culture.
                var culture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture != null ? System.Globalization.CultureInfo.DefaultThreadCurrentUICulture
                    : System.Globalization.CultureInfo.CurrentUICulture;

                engine.CurrentCulture = culture;
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // Exchange lets only the first Dispose proceed; later calls see null and return.
            if( System.Threading.Interlocked.Exchange( ref m_engine, null ) == null )
                return;

            m_writer = null;
        }
        #endregion

        internal static IEMiscellaneousMonitor Get(IInstallerEngine engine)
        {
            // The engine argument is used only when the instance is first created.
            if( s_this == null )
                s_this = new IEMiscellaneousMonitor( engine );

            return s_this;
        }
    } // class IEMiscellaneousMonitor
} // namespace Cyletec.DevInterface.CommandLineApp
