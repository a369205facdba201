/*
 * Times a synchronous or asynchronous delegate with a Stopwatch and logs one Event at the given
 * level, carrying the duration under FieldNames.Duration. The event is written in a finally block,
 * so it is logged whether the delegate returns or throws, and any exception still reaches the
 * caller. A null logger skips the logging, but the delegate still runs.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using Cyletec.NDI.Utilities.Logging;

    public static class ILoggerExtensions
    {
        public static void Time(this ILogger logger, LogLevel level, string eventName, Action method)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                method();
            }
            finally
            {
                sw.Stop();
                // ElapsedMilliseconds counts whole milliseconds, so 1.9 ms of work is logged as 1.
                logger?.Event(eventName, level, null, new Dictionary<string, double> { [FieldNames.Duration] = sw.ElapsedMilliseconds });
            }
        }

        public static T Time<T>(this ILogger logger, LogLevel level, string eventName, Func<T> method)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                return method();
            }
            finally
            {
                sw.Stop();
                logger?.Event(eventName, level, null, new Dictionary<string, double> { [FieldNames.Duration] = sw.ElapsedMilliseconds });
            }
        }

        /// <summary>
        /// Forwards to the overload below with null properties.
        /// </summary>
        public static Task TimeAsync(
            this ILogger logger, LogLevel level, string eventName, Func<Task> method) => TimeAsync(logger, level, eventName, null, method);

        public static async Task TimeAsync(this ILogger logger, LogLevel level, string eventName,
            IDictionary<string, string> properties, Func<Task> method)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                // Awaiting keeps the stopwatch running until the returned task completes, not only
                // until method hands it back; a synchronous throw inside method also reaches the
                // finally block.
                await method();
            }
            finally
            {
                sw.Stop();
                logger?.Event(eventName, level, properties, new Dictionary<string, double> { [FieldNames.Duration] = sw.ElapsedMilliseconds });
            }
        }

        public static async Task<T> TimeAsync<T>(this ILogger logger, LogLevel level, string eventName, Func<Task<T>> method)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                return await method();
            }
            finally
            {
                sw.Stop();
                logger?.Event(eventName, level, null, new Dictionary<string, double> { [FieldNames.Duration] = sw.ElapsedMilliseconds });
            }
        }

        public static async Task<T> TimeAsync<T>(this ILogger logger, LogLevel level, string eventName, IDictionary<string, string> properties,
            Func<Task<T>> method)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                return await method();
            }
            finally
            {
                sw.Stop();
                logger?.Event(eventName, level, properties, new Dictionary<string, double> { [FieldNames.Duration] = sw.ElapsedMilliseconds });
            }
        }
    }
}
