/*
 * Fans every log call out to a fixed list of child loggers, so one call reaches several sinks.
 * Each override loops over the children in the order given and passes its arguments on unchanged;
 * each child then does its own context handling. Exception is forwarded whole instead of going
 * through ExceptionImpl, and IsEnabledFor asks the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.NDI.Utilities.Logging
{
    public class MultiLogger : LoggerBase
    {
        /// <summary>
        /// Filled only in the constructor and never changed afterwards.
        /// </summary>
        private List<ILogger> loggers;

        /// <summary>
        /// ToList copies the params array, so later changes to the caller's array do not affect the
        /// list. Calling with no arguments gives an empty list: every call then does nothing and
        /// IsEnabledFor returns false.
        /// </summary>
        public MultiLogger(params ILogger[] loggers)
        {
            this.loggers = loggers.ToList();

            foreach(var logger in loggers)
            {
                // Children receive this logger's Context value once, here; the loop does not run
                // again later.
                logger.Context = this.Context;
            }
        }
        /// <summary>
        /// Children run in list order, and an exception thrown by one stops the loop, so later
        /// children miss that entry.
        /// </summary>
        public override void Critical(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            foreach(var logger in loggers)
            {
                logger.Critical(message, properties, context);
            }
        }

        public override void Error(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Error(message, properties, context);
            }
        }

        public override void Event(string name, LogLevel level, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Event(name, level, properties, metrics, context);
            }
        }

        /// <summary>
        /// Left empty because Exception below forwards to each child's own Exception.
        /// </summary>
        protected override void ExceptionImpl(Exception ex, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
        }

        public override void Exception(Exception ex, string message = null, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Exception(ex, message: message, properties: properties, metrics: metrics, context: context);
            }
        }

        public override void Information(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Information(message, properties, context);
            }
        }

        public override void Metric(string name, double value, IDictionary<string, string> properties = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Metric(name, value, properties, context);
            }
        }

        public override void Request(RequestInfo request, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Request(request, properties, metrics, context);
            }
        }

        public override void Verbose(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Verbose(message, properties, context);
            }
        }

        public override void Warning(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            foreach (var logger in loggers)
            {
                logger.Warning(message, properties, context);
            }
        }

        /// <summary>
        /// True as soon as any child is enabled for the level; false only when none is, or the list
        /// is empty.
        /// </summary>
        public override bool IsEnabledFor(LogLevel level)
        {
            foreach (var logger in loggers)
            {
                if (logger.IsEnabledFor(level))
                    return true;
            }

            return false;
        }
    }
}
