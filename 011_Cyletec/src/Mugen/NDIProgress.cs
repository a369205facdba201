/*
 * Reports progress values to a callback, either queued onto the dispatcher of the thread that
 * created the instance or run at once on the reporting thread. Both public constructors capture
 * Dispatcher.CurrentDispatcher, so an instance should be created on the thread whose dispatcher is
 * meant to run the callback.
 */
using System; 
using System.Windows.Threading;


using Cyletec.NDI.ServiceContract;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Wrapper around Progress<T> to use the original thread's dispacher
    /// </summary>
    public class NDIProgress<T1> : IProgress<T1>
    {
        Action<T1> act;
        Dispatcher context;

        NDIProgress()
        {
        }
        public NDIProgress(bool useDispatcher, Action<T1> action)
        {
            DispatchUsingCurrentDispatcher = useDispatcher;
            // Dispatcher.CurrentDispatcher returns the dispatcher of the thread running this
            // constructor, creating one if that thread has none.
            context = Dispatcher.CurrentDispatcher;
            act = action;
        }

        public NDIProgress(Action<T1> action)
        {
            DispatchUsingCurrentDispatcher = true;
            context = Dispatcher.CurrentDispatcher;
            act = action;
        }

        public bool DispatchUsingCurrentDispatcher { get; private set; }

        public void Report(T1 value)
        {

            if (act != null)
            {
                if (DispatchUsingCurrentDispatcher)
                    context.BeginInvoke(act, DispatcherPriority.Normal, value);
                else
                    act(value);
            }
        }
    }
}
