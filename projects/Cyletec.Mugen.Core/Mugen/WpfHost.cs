using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The WPF calls of code that the command-line program also runs (sign-in popup, commands).
    /// Under Mono there is no PresentationFramework, and a method whose body names a WPF type fails
    /// as a whole when it is compiled; so these calls sit in their own methods, reached only when
    /// WPF is loaded in the process.
    /// </summary>
    public static class WpfHost
    {
        private static bool IsWpfLoaded
        {
            get { return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"); }
        }

        /// <summary>
        /// True when a WPF application runs and the caller is not on its UI thread (never without WPF).
        /// </summary>
        public static bool IsOffUiThread
        {
            get { return IsWpfLoaded && IsOffApplicationThread(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsOffApplicationThread()
        {
            return Application.Current != null && Application.Current.Dispatcher.Thread != Thread.CurrentThread;
        }

        /// <summary>Queues the action on the WPF UI thread; the task completes when it has run.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task InvokeAsync(Action action)
        {
            return Application.Current.Dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>Application.Current.Shutdown(exitCode).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown(int exitCode)
        {
            Application.Current.Shutdown(exitCode);
        }

        /// <summary>
        /// Asks WPF, on its UI thread, to query every command's CanExecute again; nothing to do
        /// without WPF.
        /// </summary>
        public static void InvalidateRequerySuggested()
        {
            if (IsWpfLoaded)
            {
                InvalidateRequerySuggestedOnDispatcher();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvalidateRequerySuggestedOnDispatcher()
        {
            Application.Current?.Dispatcher.InvokeAsync(() => CommandManager.InvalidateRequerySuggested(), DispatcherPriority.Background);
        }
    }
}
