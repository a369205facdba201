/*
 * Two IProgress implementations, each holding a callback and the Dispatcher that was current on
 * the thread that constructed it. Report either queues the callback on that dispatcher without
 * waiting, or calls it directly on the reporting thread. The two-value type also serves as an
 * IProgress of its second type argument and fills the first argument with its default. The
 * dispatcher is captured only at construction, so the object should be created on the thread meant
 * to run the callbacks.
 */
using System;
using Cyletec.NDI.Utilities;
using System.Windows.Threading;

namespace Cyletec.Mugen{
    /// <summary>
    /// Progress reporter that can run the action on the dispatcher of the thread that created it.
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    public class NDIProgress<T1> : IProgress<T1>
    {
        /// <summary>
        /// May be null, in which case Report does nothing.
        /// </summary>
        private Action<T1> act;
        Dispatcher context;
        private NDIProgress()
        {
        }

        public NDIProgress(bool useDispatcher, Action<T1> action)
        {
            this.DispatchUsingCurrentDispatcher = useDispatcher;
            // CurrentDispatcher creates a dispatcher for this thread if it has none. Queued
            // callbacks run only while that thread processes its dispatcher queue.
            this.context = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.act = action;
        }

        public NDIProgress(Action<T1> action)
        {
            this.DispatchUsingCurrentDispatcher = true;
            this.context = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.act = action;
        }

        /// <summary>
        /// Set only by the constructors. When it is false, the callback runs synchronously on
        /// whichever thread calls Report.
        /// </summary>
        public bool DispatchUsingCurrentDispatcher { get; private set; }
 
        public void Report(T1 value)
        {
            if (act != null)
            {
                if (this.DispatchUsingCurrentDispatcher)
                    this.context.BeginInvoke(this.act, DispatcherPriority.Normal, new object[] { value });
                else
                    this.act(value);
            }
        }
    }

    /// <summary>
    /// Progress reporter with two values. It also serves as an IProgress of the second value;
    /// reporting only the second value passes default(T1) as the first.
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    public class NDIProgress<T1, T2> : NDI.Utilities.IProgress<T1, T2>, System.IProgress<T2>
    {
        private Action<T1, T2> act;
        Dispatcher context;

        private NDIProgress()
        {
        }

        public NDIProgress(bool SetDispatchOnCurrentDispatcher, Action<T1, T2> action)
        {
            this.DispatchUsingCurrentDispatcher = SetDispatchOnCurrentDispatcher;
            this.context = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.act = action;
        }

        public NDIProgress(Action<T1, T2> action)
        {
            this.DispatchUsingCurrentDispatcher = true;
            this.context = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.act = action;
        }

        /// <summary>
        /// Means the same here as in the single-value type. The parameterless constructor above is
        /// private, so one of these two public constructors is always used.
        /// </summary>
        public bool DispatchUsingCurrentDispatcher { get; private set; }

        public void Report(T1 value1, T2 value2)
        {
            if (act != null)
            {
                // Both values are packed into one argument array to match the two parameters of
                // the Action.
                if (this.DispatchUsingCurrentDispatcher)
                    this.context.BeginInvoke(this.act, DispatcherPriority.Normal, new object[] { value1, value2 });
                else
                    this.act(value1, value2);
            }
        }

        public void Report(T2 value2)
        {
            // For example, Report(42) on an NDIProgress<string, int> calls the action with (null,
            // 42).
            Report(default(T1), value2);
        }
    }
}
