using System;
using System.Threading;

using Unity;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    class dmManifestStatus
    {
        internal bool WasDownloadedThisSession;
        internal bool WasParsed;
    }

    class dmServerStatus
    {
        internal bool LoginRefreshIsRequested = false;
    }

    class dmInternetStatus
    {
        internal bool WasChecked = false;
        internal bool WasOkay = false;
    }

    // ************************************************************************
    internal sealed class IEDownloadMonitor : IDisposable
    {
        // --------------------------------------------------------------------
        const String kCommandLineParamsForGUI = "user {0} server \"{1}\"";
        internal dmManifestStatus ManifestStatus { get; private set; }
        internal dmInternetStatus InternetStatus { get; private set; }
        internal dmServerStatus ServerStatus { get; private set; }

        // --------------------------------------------------------------------
        private IInstallerEngine m_engine;
        private System.IO.TextWriter m_writer = GlobalAppState.InteractiveMode ? Console.Out : System.IO.TextWriter.Null;

        // --------------------------------------------------------------------
        private static IEDownloadMonitor s_this;

        // --------------------------------------------------------------------
        private IEDownloadMonitor( IInstallerEngine engine )
        {
            // This function does not throw any exceptions, as long as
            // we tie engine hooks in to things being called.
            m_engine = engine;

            IEMiscellaneousMonitor.Get();
            this.InternetStatus = new dmInternetStatus();
            this.ServerStatus = new dmServerStatus();
            this.ManifestStatus = new dmManifestStatus();

            EntryPoint.ThingsToDisposeAtTheEnd.Add( this );
        }

        // --------------------------------------------------------------------
        void _connect_to_server_and_get_manifest_if_needed()
        {
            if( Session.Current == Session.Disconnected )
            {
                var server = mxServerIdentifier.GetServerByName( GlobalAppState.GS.Login.ServerID );

                GlobalAppState.UnityContainer.Resolve<ISessionFactory>()
                    .CreateSession()
                    .StartAsync( server, GlobalAppState.GS.Login.UserName, Utils.UnsecureStringToSecure( GlobalAppState.GS.Login.NonInteractivePassword ) );
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///     Check whether "Mugen" is able to get to the internet to do things.
        /// </summary>
        /// <remarks>
        ///     This function will query the internet,
        ///     so try not to call it too terribly much.
        /// </remarks>
        internal Boolean CheckInternet( out RequestResult rc )
        {
            dmInternetStatus p = this.InternetStatus;

            //
            // If we already did the check, and it was good, then don't check again for now.
            if( p.WasChecked && p.WasOkay )
            {
                rc = new RequestResult( "Ok!", RequestResult.Result.Success );
                return true;
            }

            //
            // We have not checked for a valid connection yet for this invocation of the program.
            // So do it, and record the results.
            Boolean b = Internet.CheckInternetConnectivityAsync().Result;
            p.WasChecked = true;
            p.WasOkay = b;

            rc = RequestResult.Success;

            return b;
        }

        internal void NoteThatLoginInfoHasChanged()
        {
            this.ServerStatus.LoginRefreshIsRequested = true;
            this.ManifestStatus.WasParsed = false;
        }

        // --------------------------------------------------------------------
        internal void GetLatestManifest()
        {
        } // void GetLatestManifest();

        // ********************************************************************
        private void on_auth_reqd( AuthenticationRequiredEventArgs e )
        {
            m_writer.WriteLine( "Failed to authenticate. Action[{0}]", e.EngineMode );
            this.ServerStatus.LoginRefreshIsRequested = true;
        }

        // ********************************************************************
        #region IDisposable Members

        void IDisposable.Dispose()
        {
            if( System.Threading.Interlocked.Exchange( ref m_engine, null ) == null )
                return;

            m_writer = null;
            this.InternetStatus = null;
        }

        #endregion

        internal static IEDownloadMonitor Get()
        {
            if( s_this == null )
                s_this = new IEDownloadMonitor( GlobalAppState.InstallerEngine );

            return s_this;
        }
    } // class IEDownloadMonitor
} // namespace Cyletec.DevInterface.CommandLineApp
