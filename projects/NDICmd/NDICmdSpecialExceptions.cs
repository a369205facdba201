using Cyletec.Mugen;
using System;
using System.Threading;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Thrown when NDICmd requires the update of the NDI software
    /// in order to operate correctly with the server. The user
    /// should be informed of this condition and prompted to
    /// have the update installed.
    /// </summary>
    public class NDIUpdateException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">a message explaining the issue</param>
        public NDIUpdateException( string message )
            : base( message )
        {
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NDIUpdateException()
            : this( Localization.CmdLine_NDI_Update_Required )
        {
        }
    }

    /// <summary>
    /// Especially useful for turning asynchronous events into synchronous
    /// events. This can also be used to get past some limitations of the
    /// multithreaded environment, since some event subscribers on the engine
    /// are singular.
    /// 
    /// Call <see cref="WaitUntilDone"/> to wait synchronously until the object
    /// is signaled by <see cref="EngineAsyncEvent.GenericCallback(RequestResult)"/>,
    /// at which point execution will return.
    /// </summary>
    internal class EngineAsyncEvent : IDisposable
    {
        /// <summary>
        /// m_result is written before the event is set, so a thread released from WaitUntilDone
        /// reads the result delivered with that signal.
        /// </summary>
        private RequestResult m_result = null;
        private System.Threading.AutoResetEvent m_we_are_done = new AutoResetEvent( false );
        private OnEngineAsyncEventFired m_callback = null;
        private string m_name = null;

        internal EngineAsyncEvent( string name )
        {
            m_name = name;
        }
        internal EngineAsyncEvent( string name, OnEngineAsyncEventFired cb )
        {
            m_name = name;
            m_callback = cb;
        }

        /// <summary>
        /// The order is: store the result, release the waiter, then run the optional callback. The
        /// callback therefore may run on the signalling thread while the waiter has already
        /// resumed.
        /// </summary>
        private void Done( RequestResult result )
        {
            m_result = result;
            m_we_are_done.Set();

            if( m_callback != null )
            {
                m_callback( this );
            }
        }

        internal void GenericCallback( RequestResult result )
        {
            Done( result );
        }

        /// <summary>
        /// Blocks with no timeout. The auto-reset event releases one waiter per signal and then
        /// resets.
        /// </summary>
        internal void WaitUntilDone()
        {
            m_we_are_done.WaitOne();
        }

        internal RequestResult LastResult
        {
            get { return m_result; }
        }

        /// <summary>
        /// The null check makes a second Dispose a no-op.
        /// </summary>
        public void Dispose()
        {
            if( m_we_are_done == null ) return;

            m_we_are_done.Dispose();
            m_we_are_done = null;
            m_result = null;
            m_callback = null;
        }
    }
}
