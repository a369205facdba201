/*
 * Writes each log call to the console as a UTC timestamped header line followed by tab-indented
 * key/value lines, in a color pair chosen per kind of call. Message-style calls share the Trace
 * helper, while Event, ExceptionImpl, Metric and Request build their own text, adding metrics or
 * request fields. Every method first obtains a context from CombineContext and lists its
 * Properties after the caller's. The text is built outside the lock, and only the color change and
 * the write are serialized, so entries from concurrent threads do not interleave or swap colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cyletec.NDI.Utilities.Logging
{
    public class ConsoleLogger : LoggerBase
    {
        /// <summary>
        /// Static, so one lock covers every instance in the process; colors are global console
        /// state, and setting them and writing must happen as one step.
        /// </summary>
        private static object lck = new object();

        /// <summary>
        /// Builds the whole entry in memory before writing: caller properties first, then the
        /// combined context's properties.
        /// </summary>
        protected void Trace(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string message, IDictionary<string, string> properties = null, Context context = null)
        {
            var ctx = CombineContext(context);

            var sb = new StringBuilder();
            sb.AppendLine($"{DateTime.UtcNow.ToString()}: {message}");
            // Concat does not merge keys, so a key in both the caller's dictionary and the context
            // is printed twice, caller's value first.
            var allProperties = properties != null ? properties.Concat(ctx.Properties).ToList() : ctx.Properties.ToList();
            foreach (var kv in allProperties)
            {
                // Null, empty or whitespace-only values are skipped, so an unset property adds no
                // line; keys are not checked.
                if(!string.IsNullOrWhiteSpace(kv.Value))
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }

            // Colors are not restored after the write; each entry sets both before printing, so
            // its colors hold until the next entry.
            lock (lck)
            {
                Console.ForegroundColor = foregroundColor;
                Console.BackgroundColor = backgroundColor;
            
                Console.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Critical prints red on yellow, the same pair ExceptionImpl uses.
        /// </summary>
        public override void Critical(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(ConsoleColor.Red, ConsoleColor.Yellow, message, properties, context);
        }

        public override void Error(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(ConsoleColor.Red, ConsoleColor.White, message, properties, context);
        }

        public override void Event(string name, LogLevel level, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            var ctx = CombineContext(context);

            var sb = new StringBuilder();
            sb.AppendLine($"{DateTime.UtcNow.ToString()}: {name}");
            var allProperties = properties != null ? properties.Concat(ctx.Properties) : ctx.Properties;
            foreach (var kv in allProperties)
            {
                if (!string.IsNullOrWhiteSpace(kv.Value))
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }

            // Metric values are printed as they are, with no filter; zero and NaN still produce a
            // line, unlike blank property values.
            if(metrics != null)
            {
                foreach(var kv in metrics)
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }            

            lock (lck)
            {
                Console.ForegroundColor = ConsoleColor.Blue;
                Console.BackgroundColor = ConsoleColor.White;
            
                Console.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// The header carries only ex.Message; the full ex.ToString(), with type and stack trace,
        /// goes last, after properties and metrics.
        /// </summary>
        protected override void ExceptionImpl(Exception ex, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            var ctx = CombineContext(context);

            var sb = new StringBuilder();
            sb.AppendLine($"{DateTime.UtcNow.ToString()}: {ex.Message}");
            var allProperties = properties != null ? properties.Concat(ctx.Properties) : ctx.Properties;
            foreach (var kv in allProperties)
            {
                if (!string.IsNullOrWhiteSpace(kv.Value))
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }

            if (metrics != null)
            {
                foreach (var kv in metrics)
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }

            sb.AppendLine(ex.ToString());

            lock (lck)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.BackgroundColor = ConsoleColor.Yellow;

                Console.WriteLine(sb.ToString());
            }
        }

        public override void Information(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(ConsoleColor.White, ConsoleColor.Black, message, properties, context);
        }

        /// <summary>
        /// The value goes on the header line as "name: value"; there is no separate metrics section
        /// here.
        /// </summary>
        public override void Metric(string name, double value, IDictionary<string, string> properties = null, Context context = null)
        {
            var ctx = CombineContext(context);

            var sb = new StringBuilder();
            sb.AppendLine($"{DateTime.UtcNow.ToString()}: {name}: {value}");
            var allProperties = properties != null ? properties.Concat(ctx.Properties) : ctx.Properties;
            foreach (var kv in allProperties)
            {
                if (!string.IsNullOrWhiteSpace(kv.Value))
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }
            lock (lck)
            {
                Console.ForegroundColor = ConsoleColor.Magenta;
                Console.BackgroundColor = ConsoleColor.White;

                Console.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Request line is method and URL, then response code and duration (TimeSpan text) are
        /// always printed, even when blank.
        /// </summary>
        public override void Request(RequestInfo request, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, Context context = null)
        {
            var ctx = CombineContext(context);

            var sb = new StringBuilder();
            sb.AppendLine($"{DateTime.UtcNow.ToString()}: {request.HttpMethod} {request.Url}");
            sb.AppendLine($"\tresponse code: {request.ResponseCode}");
            sb.AppendLine($"\tduration: {request.Duration}");
            var allProperties = properties != null ? properties.Concat(ctx.Properties) : ctx.Properties;
            foreach (var kv in allProperties)
            {
                if (!string.IsNullOrWhiteSpace(kv.Value))
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }

            if (metrics != null)
            {
                foreach (var kv in metrics)
                {
                    sb.AppendLine($"\t{kv.Key}: {kv.Value}");
                }
            }

            lock (lck)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.BackgroundColor = ConsoleColor.Black;

                Console.WriteLine(sb.ToString());
            }
        }

        public override void Verbose(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(ConsoleColor.Gray, ConsoleColor.Black, message, properties, context);
        }

        public override void Warning(string message, IDictionary<string, string> properties = null, Context context = null)
        {
            Trace(ConsoleColor.Yellow, ConsoleColor.Black, message, properties, context);
        }

        /// <summary>
        /// No level is filtered out by this logger.
        /// </summary>
        public override bool IsEnabledFor(LogLevel level)
        {
            return true;
        }
    }
}
