/*
 * Connects engine callbacks to a thread that waits for them. CompletionCallback stores the result,
 * signals an auto-reset event and then calls the completion delegate. ProgressCallback records the
 * percentage and message before calling the update delegate. WaitUntilDone blocks on that event,
 * and Dispose releases it.
 */
using System;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal delegate void OnEngineAsyncProgressEventFired( EngineAsyncProgressEvent mr_eventer );

    class EngineAsyncProgressEvent : IDisposable
    {
        // ********************************************************************
        private System.Threading.AutoResetEvent m_we_are_done = new System.Threading.AutoResetEvent( initialState: false );
        private OnEngineAsyncProgressEventFired m_callback_done;
        private OnEngineAsyncProgressEventFired m_callback_update;
        private Cyletec.Mugen.RequestResult m_result;

        // ********************************************************************
        internal EngineAsyncProgressEvent( OnEngineAsyncProgressEventFired on_complete, OnEngineAsyncProgressEventFired on_update )
        {
            m_callback_done = on_complete;
            m_callback_update = on_update;
        }

        // ********************************************************************
        internal void CompletionCallback( Cyletec.Mugen.RequestResult result )
        {
            m_result = result;
            // Set runs before the completion delegate, so a thread in WaitUntilDone may resume
            // while that delegate is still executing; LastResult is already stored by then.
            m_we_are_done.Set();

            // Either delegate may be null, and a null one is skipped.
            if( m_callback_done != null )
                m_callback_done( this );
        }

        // ********************************************************************
        internal void ProgressCallback( Cyletec.Mugen.ProgressUpdateEventArgs e )
        {
            this.Percentage = e.Percentage;
            this.Message = e.Message;

            if( m_callback_update != null )
                m_callback_update( this );
        }

        // ********************************************************************
        internal void WaitUntilDone()
        {
            // The event is auto-reset. A Set that comes before the wait is kept, so this returns
            // at once. Each Set releases only one wait, so a second call after a single completion
            // blocks until the next completion.
            m_we_are_done.WaitOne();
        }

        // ********************************************************************
        internal Cyletec.Mugen.RequestResult LastResult { get { return m_result; } }
        internal UInt32 Percentage { get; private set; }
        internal String Message { get; private set; }

        // ********************************************************************
        public void Dispose()
        {
            // A null event marks an instance that is already disposed, so repeated Dispose calls
            // do nothing.
            if( m_we_are_done == null )
                return;
            m_we_are_done.Dispose();
            m_we_are_done = null;
            m_result = null;
        }
    }
}
