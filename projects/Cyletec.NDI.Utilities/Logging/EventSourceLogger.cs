/*
 * Sends log calls to an EventSource created under a given name, so they can be read by event
 * tracing listeners. Each public method maps its call to an EventLevel and goes through Trace,
 * which wraps message, properties, metrics and the context from CombineContext into an
 * EventSourceData payload. Exceptions and requests are first flattened into property and metric
 * entries keyed by FieldNames or fixed strings.
 */
using System;
using System.Diagnostics.Tracing;
using System.Collections.Generic;

namespace Cyletec.NDI.Utilities.Logging
{
    public class EventSourceLogger : LoggerBase
    {
        /// <summary>
        /// Created once in the constructor and used for every write by this logger.
        /// </summary>
        private EventSource eventSource;

        public EventSourceLogger(string eventSourceName) : base()
        {
            // Create the event source with the passed-in name.
            eventSource = new EventSource(eventSourceName);
        }

        /// <summary>
        /// The message is also the event name, so each distinct message text shows up as its own
        /// event name to listeners.
        /// </summary>
        protected void Trace(EventLevel level, string message, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            var ctx = CombineContext(context);
            var data = new EventSourceData
            {
                Context = ctx,
                Message = message,
                Properties = properties,
                Metrics = metrics
            };

            // The payload type and its nested types carry EventData, which lets EventSource.Write
            // serialize their public properties.
            eventSource.Write(message, new EventSourceOptions { Level = level }, data);
        }

        public override void Critical(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(EventLevel.Critical, message, properties, context: context);
        }

        public override void Error(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(EventLevel.Error, message, properties, context: context);
        }

        public override void Event(string name, LogLevel level, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            Trace(EventLevel.Informational, name, properties, metrics, context: context);
        }

        /// <summary>
        /// A null properties argument is replaced by a new dictionary; a caller's dictionary is
        /// changed in place and keeps the "exception" entry, overwriting one already there.
        /// </summary>
        protected override void ExceptionImpl(Exception ex, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            if(properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            properties["exception"] = ex.ToString();
            // Exceptions are written at Critical level, with ex.Message as event name and the full
            // ex.ToString() under "exception".
            Trace(EventLevel.Critical, ex.Message, properties, context: context);
        }

        public override void Information(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(EventLevel.Informational, message, properties, context: context);
        }

        public override void Warning(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(EventLevel.Warning, message, properties, context: context);
        }

        public override void Verbose(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(EventLevel.Verbose, message, properties, context: context);
        }

        public override void Metric(string name, double value, IDictionary<string, string> properties = null, Context context = null)
        {
            // The value travels as a one-entry metrics dictionary keyed by the metric name itself.
            Trace(EventLevel.Informational, name, properties, new Dictionary<string, double>() { { name, value } }, context: context);
        }

        public override bool IsEnabledFor(LogLevel level)
        {
            return true;
        }

        public override void Request(RequestInfo request, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            var ctx = CombineContext(context);

            if (properties == null)
                properties = new Dictionary<string, string>();

            // These writes overwrite same-named keys and stay in a dictionary the caller passed
            // in; request.Url must be non-null or ToString throws.
            properties[FieldNames.Request.ResponseCode] = request.ResponseCode;
            // "o" gives the round-trip ISO 8601 form, offset included.
            properties[FieldNames.EventTime] = request.StartTime.ToString("o");
            properties[FieldNames.Request.HttpMethod] = request.HttpMethod;
            properties[FieldNames.Request.Url] = request.Url.ToString();

            if (metrics == null)
                metrics = new Dictionary<string, double>();

            // Duration goes in as total milliseconds, so 1.5 seconds becomes 1500.
            metrics[FieldNames.Duration] = request.Duration.TotalMilliseconds;

            Trace(EventLevel.Informational, "request", properties, metrics, context: context);
        }
    }
}
