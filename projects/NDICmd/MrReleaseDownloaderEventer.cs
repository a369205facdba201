using System;
using System.IO;
using System.Threading;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    class MrReleaseDownloaderEventer : IDisposable
    {
        // ********************************************************************
        private AutoResetEvent m_we_are_done = new AutoResetEvent( false );
        private object m_lock = new Object();
        private RequestResult m_result;
        private TextWriter m_writer = !Console.IsOutputRedirected ? Console.Out : System.IO.TextWriter.Null;

        // ********************************************************************
        private TimeSpan m_update_frequency = new TimeSpan( 0, 0, 0, 0, 500 ); // Half a second.
        private DateTime m_last_recorded_time = DateTime.Now;

        // ********************************************************************
        internal Guid DownloadReleaseLastID = Guid.Empty;
        internal UInt32 DownloadReleaseLastProgress = 0;

        // ********************************************************************
        public MrReleaseDownloaderEventer()
        {

        }

        // ********************************************************************
        /// <summary>
        ///  This should be called once a release has completed (either successfully, or failed).
        /// </summary>
        internal void OnComplete( RequestResult result )
        {
            m_result = result;

            if( DownloadReleaseLastID != Guid.Empty )
            {
                DownloadReleaseLastID = Guid.Empty;
                DownloadReleaseLastProgress = 0;

                // Ensure that the last message isn't chopped.
                m_writer.WriteLine();
                m_last_recorded_time = DateTime.Now;
            }

            m_we_are_done.Set();
        }

        // ********************************************************************
        /// <summary>
        ///  This should be called to track/print the progress of the named release.
        /// </summary>
        internal void OnUpdate( IRelease release )
        {
            lock( m_lock )
            {
                // If no information has started coming down yet,
                // then there is no point in printing this information again.
                if( release.Progress == 0 )
                    return;

                // Compare the download id with the last one, if different, print out the update.
                // Or print out the update once per request frequency.
                if( DownloadReleaseLastID != release.Id )
                {
                    // Say what we are downloading, and save it for the next run in case it does not change.
                    m_writer.WriteLine( String.Format( Localization.Cmdline_PackageDownloading, release.Name ) );
                }
                else if( ( DateTime.Now - m_last_recorded_time ) > m_update_frequency )
                {
                    // Note the percentage amount using a set amount of space.
                    m_writer.Write( "{0,03}%", release.Progress );
                    m_writer.Write( "" );

                    // Record the last time we did this, so that we don't do it again too soon.
                    m_last_recorded_time = DateTime.Now;
                }

                DownloadReleaseLastID = release.Id;
                DownloadReleaseLastProgress = release.Progress;
            }
        }

        // ********************************************************************
        internal void WaitUntilDone()
        {
            m_we_are_done.WaitOne();
        }

        // ********************************************************************
        internal RequestResult LastResult { get { return m_result; } }

        // ********************************************************************
        public void Dispose()
        {
            if( m_we_are_done == null )
                return;
            m_we_are_done.Dispose();
            m_we_are_done = null;
            m_result = null;
        }
    } // class MrReleaseDownloaderEventer
} // namespace Cyletec.DevInterface.CommandLineApp
