using System;
using System.Windows.Threading;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class Enables Thread safe progress updates from resource intensive background tasks (blocking operations) -> to a UI handler
    /// such usage derived from the recommended examples for MSFT libraries such as PLINQ and DataFlows here to ensure better compatibility and less
    /// unknown quirks with frameworks by using their standard for threadsafe notification updates on the main UI thread.
    /// 
    /// We use a dispatcher to support progress reporting from resource intensive blocking operations back on the main thread.
    /// The default behavior is to use a dispatcher.  If you set useDispatcher to false, Report will invoke the handler invoking
    /// the handler synchronously (WinForms will do this.). Typically you will structure these classes with IProgress related
    /// objects in the view model class, for lifetime - that look something like
    /// 
    /// ProgressView = new Progress<ProgressType>(info => ProgressValue = progressValue.Progress);
    /// 
    /// ProgressView and ProgressValue are likely properties in the class.  ProgressView is the object that manages reporting progress
    /// thread safe on the main thread.
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    public class NDIProgress<T1> : IProgress<T1>
    {
        /// <summary>
        /// Fixed at construction. When true, Report queues the callback instead of running it
        /// inline.
        /// </summary>
        public bool DispatchUsingCurrentDispatcher { get; private set; }

        Action<T1> act;

        private Dispatcher context;

        private NDIProgress() { }

        /// <summary>
        /// Used to determine if synchronization context will be used for the invocation of callbacks.
        /// </summary>
        /// <param name="useDispatcher">Set to false if no synchronization context should be used</param>
        /// <param name="action">The progress callback</param>
        public NDIProgress(bool useDispatcher, Action<T1> action)
        {
            DispatchUsingCurrentDispatcher = useDispatcher; 
            // CurrentDispatcher belongs to the constructing thread and creates one if that thread
            // has none. Construct this on the UI thread, or dispatched callbacks may never run.
            context = Dispatcher.CurrentDispatcher;

            this.act = action;
        }

        /// <summary>
        /// Use the current synchronization context (on current dispatcher) to invoke progress callbacks
        /// </summary>
        /// <param name="action">The progress callback.</param>
        public NDIProgress(Action<T1> action)
        {
            DispatchUsingCurrentDispatcher = true;
            context = Dispatcher.CurrentDispatcher;

            this.act = action;
        }


        /// <summary>
        ///  Report will invoke the registered progress handler callback, and will use a synchronization context if present.
        /// </summary>
        /// <param name="value"></param>
        public void Report(T1 value)
        {
            // A null action makes Report a no-op.
            if (this.act != null)
            {
                if (DispatchUsingCurrentDispatcher)
                {
                    // BeginInvoke returns at once. Callbacks run later on the dispatcher thread,
                    // in queue order at Normal priority.
                    context.BeginInvoke(this.act, DispatcherPriority.Normal, value);
                }
                else
                {
                    // Runs on the reporting thread. The callback must handle its own thread
                    // affinity.
                    this.act(value);
                }
            }
        }

    }

    /// <summary>
    /// This class Enables Thread safe progress updates from resource intensive background tasks (blocking operations) -> to a UI handler
    /// such usage derived from the recommended examples for MSFT libraries such as PLINQ and DataFlows here to ensure better compatibility and less
    /// unknown quirks with frameworks by using their standard for threadsafe notification updates on the main UI thread.
    /// 
    /// We use a dispatcher to support progress reporting from resource intensive blocking operations back on the main thread.
    /// The default behavior is to use a dispatcher.  If you set useDispatcher to false, Report will invoke the handler invoking
    /// the handler synchronously (WinForms will do this.). Typically you will structure these classes with IProgress related
    /// objects in the view model class, for lifetime - that look something like
    /// 
    /// ProgressView = new Progress<ProgressType>(info => ProgressValue = progressValue.Progress);
    /// 
    /// ProgressView and ProgressValue are likely properties in the class.  ProgressView is the object that manages reporting progress
    /// thread safe on the main thread.
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    public class NDIProgress<T1, T2> : IProgress<T1, T2>, IProgress<T2>
    {
        public bool DispatchUsingCurrentDispatcher { get; private set; }
        Action<T1, T2> act;

        private Dispatcher context;
        private NDIProgress() { }

        /// <summary>
        /// Used to determine if synchronization context will be used for the invocation of callbacks.
        /// </summary>
        /// <param name="SetDispatchOnCurrentDispatcher">Set to false if no synchronization context should be used</param>
        /// <param name="action">The progress callback action</param>
        public NDIProgress(bool SetDispatchOnCurrentDispatcher, Action<T1, T2> action)
        {
            DispatchUsingCurrentDispatcher = SetDispatchOnCurrentDispatcher;
            // Same rule as the single-value version: the dispatcher comes from the thread that
            // constructs this.
            context = Dispatcher.CurrentDispatcher;
            this.act = action;
        }

        /// <summary>
        /// Use the current synchronization context (on current dispatcher) to invoke progress callbacks
        /// </summary>
        /// <param name="action"></param>
        public NDIProgress(Action<T1, T2> action)
        {
            DispatchUsingCurrentDispatcher = true; 
            context = Dispatcher.CurrentDispatcher;
            this.act = action;
        }

        /// <summary>
        /// NDIProgress will invoke the handler, and if no synchronization handler is present - will use the sync context from the current Dispatcher.Current if enabled (UseDispatcher property)
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        public void Report(T1 value1, T2 value2)
        {
            if (this.act != null)
            {
                if (DispatchUsingCurrentDispatcher)
                {
                    context.BeginInvoke(this.act, DispatcherPriority.Normal, value1, value2);
                }
                else
                {
                    this.act(value1, value2);
                }
            }
        }

        // quick wrapper to enable us to send a value via interface expecting only T2
        public void Report(T2 value2)
        {
            // The receiver sees default(T1), so it cannot tell this call from a real Report with a
            // default first value.
            Report(default(T1), value2);
        }
    }
}
