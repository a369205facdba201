using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Cyletec.Mugen;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.DevInterface.CommandLineApp
{
    // ************************************************************************
    internal sealed class IEInstallMonitor : IDisposable
    {
        // --------------------------------------------------------------------
        private IInstallerEngine m_engine;
        private EngineAsyncProgressEvent m_toast_eventer;
        private System.IO.TextWriter m_writer = GlobalAppState.InteractiveMode ? Console.Out : System.IO.TextWriter.Null;

        // --------------------------------------------------------------------
        private static IEInstallMonitor s_this;

        // --------------------------------------------------------------------
        private IEInstallMonitor( IInstallerEngine engine, Boolean getManifest = true )
        {
            // Things are always tied in at construction time.
            m_engine = engine;

            // Go ahead and create these other two things bleow.
            IEMiscellaneousMonitor.Get();
            IEDownloadMonitor dMon = IEDownloadMonitor.Get();

            // The manifest information is not always needed,
            // since we might be doing a Checksum operation, or a
            // delete operation that just does not need that information.
            // So allow the caller to override that. ;-)
            if( getManifest )
            {
                if( !dMon.ManifestStatus.WasParsed )
                    dMon.GetLatestManifest();
            }

            m_toast_eventer = new EngineAsyncProgressEvent( this._on_delete_completed, this._on_delete_updated );

            // Make sure we have hooked up, as we could have
            // swapped the InstallEngine at other times
            // (say from the GUI transfer, or an environment reload event).
            this.SetupInstallerEngineHooks();

            EntryPoint.ThingsToDisposeAtTheEnd.Add( this );
        }

        // ********************************************************************
        private void SetupInstallerEngineHooks()
        {
            var engine = m_engine;

            // REMEMBER:  You need to do this if you ever replace the
            // engine.
            if( m_toast_eventer != null )
            {
                m_toast_eventer.Dispose();
                m_toast_eventer = null;
            }

            m_toast_eventer = new EngineAsyncProgressEvent( this._on_delete_completed, this._on_delete_updated );
        }
        // ********************************************************************
        private void _on_delete_updated( EngineAsyncProgressEvent mr_eventer )
        {

        }

        // ********************************************************************
        private void _on_delete_completed( EngineAsyncProgressEvent mr_eventer )
        {

        }

        // ********************************************************************
        /// <summary>
        ///     This function should be called after an upgrade or install process is complete.
        /// </summary>
        private void _cleanup_after_install_process()
        {
            //
            // After the install process completes, clear out the requests we have made for installs or upgrades:
            m_engine.ActiveContext.Families
                .Where( fam => fam.Action != InstallerAction.None /* this is the 'nothing' the user wants to do, but can pick for the UI */ )
                .ForEach( f => { f.ReleaseSelected = Release.None; } );
        }

        // ********************************************************************
        /// <summary>
        ///     Worker function to start the install from scratch sequence. This is in the middle of the stuff to either do upgrade,
        ///     install or uninstall.
        /// </summary>
        private void _run_install_sequence( CommandlineParser.CommandOutput rc = null )
        {
            var engine = m_engine;

            // And do another async operation for the "installation" operation.
            engine.RunAsync( false, default( System.Threading.CancellationToken ) ).Wait();

            // cleanup after we are finished with the installer.
            _cleanup_after_install_process();
        }

        private void _run_uninstall_sequence()
        {
            m_engine.RunAsync( false, default( System.Threading.CancellationToken ) ).Wait();

            // cleanup after we are finished with the installer.
            _cleanup_after_install_process();
        }

        // ********************************************************************
        #region Higher Level Operations ~ INSTALL what the user wants
        // ********************************************************************
        internal bool IsEnvironmentPureZarf( IEnvironmentInfo environment )
        {
            if( environment == null )
                throw new ArgumentNullException( nameof( environment ) );

            bool b_all_sdks_are_zarf = environment.Sdks.All( r => r.PackagingFormat == Cyletec.NDI.Common.Models.PackagingFormat.ZARF_FullConversionToInternalFormat );
            bool b_all_releases_are_zarf = environment.InstalledReleases.All( r => r.PackagingFormat == Cyletec.NDI.Common.Models.PackagingFormat.ZARF_FullConversionToInternalFormat );

            return b_all_sdks_are_zarf && b_all_releases_are_zarf;
        }

        // ********************************************************************
        internal void DeleteEnvironment( CommandlineParser.CommandOutput rc, IEnvironmentInfo env, bool data_is_from_recorder )
        {
            if( !this.IsEnvironmentPureZarf( env ) )
            {
                // Request a new manifest be downloaded if we don't have it.
                // Download to default server.
                IEDownloadMonitor.Get().GetLatestManifest();
            }

            IInstallerEngine engine = m_engine;
            if( data_is_from_recorder )
            {
                var _env = env;
                env = engine.ActiveContext.Environments.Where( ex => ex.Name == _env.Name )
                    .FirstOrDefault();
            }

            engine.SetEnvironment( env ).ThrowIfFailure();

            var path = env.GetInstallationPath();

            rc.PrintedResults.Add( string.Format( "Deleting [{0}]", path ) );

            Cyletec.NDI.Infrastructure.IoC.ServiceLocator.Get<IEnvironmentService>().DeleteEnvironmentAsync( env, CancellationToken.None, null ).Wait();

            if( FileSystemUtils.DirectoryExists( path ) )
            {
                FileSystemUtils.SafeDirectoryDelete( path );

                if( FileSystemUtils.DirectoryExists( path ) )
                {
                    rc.PrintedResults.Add( Localization.InstallerViewModel_DeleteEnvironmentFailed );

                    System.Collections.Generic.IEnumerable<string> files = null;
                    if( FileSystemUtils.TryGetFilesInDirectory( path, recursive: true, files: out files ) )
                    {
                        if( files.Any() )
                        {
                            files.ForEach( f => rc.PrintedResults.Add( f ) );
                        }
                    }

                    return;
                }
            }

            if( GlobalAppState.GS.RemoveGlobalsAfterLastEnv )
            {
                // Re-get the installer engine, as it just kind of went away since we removed it from the database.
                engine = m_engine = Session.Disconnected.CreateInstallerEngine( null );
                this.SetupInstallerEngineHooks();

                var globals = engine.ActiveContext.Releases.Where( r => r.IsGlobal && r.InstallationRecorded && r.Family != null && (Cyletec.NDI.Common.Models.FamilyExtensions.IsNDIComponent( r.Family ) == false) );

                if( !GlobalAppState.Recorder.Environments.Any() && globals.Any() )
                {
                    globals.ForEach( p => p.Family.Action = InstallerAction.Remove );

                    this._run_uninstall_sequence();
                }
            }
        } // void DeleteEnvironment();

        // ********************************************************************
        /// <summary>
        /// Determines if an environment has any packages that are upgradable.
        /// </summary>
        /// <returns>0: There are no updates available; 1: there are updates available</returns>
        internal Int32 CheckEnvironmentForUpdates( CommandlineParser.CommandOutput rc, IEnvironmentInfo env, bool data_is_from_recorder )
        {
            IEDownloadMonitor.Get().GetLatestManifest();

            IInstallerEngine engine = m_engine;
            Int32 rc_whatToDo = 0;

            if( data_is_from_recorder )
            {
                var _env = env;
                env = engine.ActiveContext.Environments.Where( ex => ex.Name == _env.Name )
                    .FirstOrDefault();
                if( env == null )
                {
                    return rc_whatToDo;
                }
            }

            engine.SetEnvironment( env );

            var list = env.InstalledReleases.Where( r => r != null && r.Family != null && r.Family.IsUpgradeAvailable() );
            var cnt = list.Count();
            if( cnt > 0 )
            {
                ++rc_whatToDo;

                string msg = string.Format( "There are {0} updates available for: {1}", cnt, env.GetInstallationPath() );
                rc.PrintedResults.Add( msg );

                foreach( var i in list )
                {
                    IFamily family = i.Family;
                    string msg_2 = string.Format( "   * {0}: from [v{1}] to [v{2}]", family.Name, i.Version, family.LatestRelease.Version );
                    rc.PrintedResults.Add( msg_2 );
                }
            }

            return rc_whatToDo;
        } // int CheckEnvironmentForUpdates();

        // ********************************************************************        
        internal async Task<Boolean> UpdateEnvironment( CommandlineParser.CommandOutput rc, IEnvironmentInfo env, bool data_is_from_recorder )
        {
            IEDownloadMonitor.Get().GetLatestManifest();

            IInstallerEngine engine = m_engine;
            if( data_is_from_recorder )
            {
                var _env = env;
                env = engine.ActiveContext.Environments.Where( ex => ex.Name == _env.Name )
                    .FirstOrDefault();
            }

            var state = new ApplicationState();
            var updateService = new UpdateService( engine, state );

            try
            {
                var updates = ( await updateService.GetAvailableUpdatesAsync( env, true ) ).ToList();
                if( ( updates != null )
                    && updates.Any()
                    )
                {
                    //
                    // We performed updates, otherwise there really is probably nothing to do. ;-)
                    // So we need to ensure that the rest of the families the previous version has, also get handled, because
                    // that is how the old behavior reacted to auto-upgrades. (It should happen automatically, by design, until we get it right)
                    var fams = updates.Select( r => r.Family ).ToList();
                    var all_others = engine.ActiveContext.Families
                        .Where( fam => fam.Action != Cyletec.Mugen.InstallerAction.None ).Except( fams );

                    fams.AddRange( all_others );
                }

                if( !this.IsEulaAccepted( rc ) )
                    return true;

                this.RunInstallProcess( rc );
                return true;
            }
            catch( UpdateNotPossibleException ex )
            {
                var msg = String.Format( Localization.Errors_IncompatibleReleasesAlreadyInstalledOnUpdate, string.Join( ",", ex.Families.Select( f => f.ReleaseInstalled.Name ).ToArray() ) );
                rc.PrintedResults.Add( msg );

                // And since we told the user the things they wanted to know, don't print a nasty stacktrace.
                return true;
            }
        } // bool UpdateEnvironment( env )

        // ********************************************************************
        internal void RunInstallProcess( CommandlineParser.CommandOutput rc = null )
        {
            this._run_install_sequence( rc );
        }

        // ********************************************************************
        /// <summary>
        ///  Determines if the EULA has been accepted for an install or update.
        /// </summary>
        /// <returns>True if EULAs are empty, already accepted by commandline, or accepted by user interactively.</returns>
        internal Boolean IsEulaAccepted( CommandlineParser.CommandOutput rc )
        {
            var mr = GlobalAppState.InstallerEngine;

            var list = mr.ActiveContext.Families
                    .Where( f => f.Action != InstallerAction.None )    /* this is the 'nothing' the user wants to do, but can pick for the UI */
                    .Select( f => f.ReleaseSelected )
                    .Where( r => string.IsNullOrEmpty( r.EULA ) == false )
                    .Where( r => GlobalAppState.RecorderService.IsInstalledAnywhere( r.Id, r.IsGlobal ) == false )
                    .ToList();

            if( list.Any() )
            {
                if( !GlobalAppState.AutoAcceptLicenseTerms )
                {
                    rc.PrintedResults.Add( Cyletec.Mugen.Localization.Cmd2_Simple_TermsNotAccepted );
                    return false;
                }

                foreach( var i in list )
                {
                    rc.PrintedResults.Add( String.Format( Cyletec.Mugen.Localization.Cm2_Simple_TermsAccepted, i.Name, i.EULA ) );
                }
            }

            return true;
        }

        internal void RunUninstallProcess()
        {
            this._run_uninstall_sequence();
        }
        // ********************************************************************
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            if( Interlocked.Exchange( ref m_engine, null ) == null )
                return;

            m_toast_eventer.Dispose();
            m_toast_eventer = null;
        }

        #endregion

        internal static IEInstallMonitor Get( Boolean getManifest = true )
        {
            if( s_this == null )
                s_this = new IEInstallMonitor( GlobalAppState.InstallerEngine, getManifest );

            return s_this;
        } // IEInstallMonitor Get()

    } // class IEInstallMonitor
} // namespace Cyletec.DevInterface.CommandLineApp
