/*
 * Logging contract with a method per severity plus events, metrics, exceptions and requests. Every
 * write method accepts optional properties and an optional Context.
 */
namespace Cyletec.NDI.Utilities.Logging
{
    using System;
    using System.Collections.Generic;

    public interface ILogger
    {
        /// <summary>
        /// Each write method also takes its own optional Context argument.
        /// </summary>
        Context Context { get; set; }

        void Critical(string message, IDictionary<string, string> properties = null, Context context = null);

        void Error(string message, IDictionary<string, string> properties = null, Context context = null);

        /// <summary>
        /// Has no level parameter; the attribute points callers to the overload below that takes a
        /// LogLevel.
        /// </summary>
        [Obsolete("Use Event(string,LogLevel,IDictionary<string,string>,IDictionary<string,double>,Context) instead.")]
        void Event(string name, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null);

        void Event(string name, LogLevel level, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null);

        void Exception(Exception ex, string message = null, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null);

        void Information(string message, IDictionary<string, string> properties = null, Context context = null);

        void Metric(string name, double value, IDictionary<string, string> properties = null, Context context = null);

        void Verbose(string message, IDictionary<string, string> properties = null, Context context = null);

        void Warning(string message, IDictionary<string, string> properties = null, Context context = null);

        void Request(RequestInfo request, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null);

        /// <summary>
        /// Takes a LogLevel, whose values rise from All at 0 through Critical to Off at 99.
        /// </summary>
        bool IsEnabledFor(LogLevel level);
    }
}
