#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Cyletec.NDI.Utilities.Configuration;
using Cyletec.NDI.Utilities.Extensions;

#endregion

namespace Cyletec.NDI.Utilities.Logging
{
	/// <summary>
	/// Optional base class other implementations should inherit from to ensure consistent behavior with exception 
	/// handling, aggregating exception messages and the inner exceptions.
	/// </summary>
	public abstract class LoggerBase : ILogger
	{
		/// <summary>
		/// The context of the current customer.
		/// </summary>
		private Context context;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoggerBase"/> class.
		/// </summary>
		protected LoggerBase() : this(new Context())
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="LoggerBase"/> class.
		/// </summary>
		/// <param name="context">The context of the current customer.</param>
		protected LoggerBase(Context context)
		{
			// Stored as given; the parameterless constructor supplies an empty Context so
			// CombineContext has a default to fall back on.
			this.context = context;
		}
		
		/// <summary>
		/// Gets or sets the context.
		/// </summary>
		/// <value>The context of the current customer.</value>
		public Context Context
		{
			get => context;
			// Replacing the context affects every later call that relies on CombineContext,
			// including calls already in progress on other threads.
			set => context = value;
		}
		
		/// <summary>
		/// Logs a critical message to the listener. Critical messages are always logged.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Critical(string message, IDictionary<string, string> properties = null, Context context = null);
		
		/// <summary>
		/// Logs an error message to the listener.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Error(string message, IDictionary<string, string> properties = null, Context context = null);

		/// <summary>
		/// Logs an event to the listener.
		/// </summary>
		/// <param name="name">The event name.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="metrics">The metrics.</param>
		/// <param name="context">The context of the current customer.</param>
		public void Event(string name, 
		                  IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null,
		                  Context context = null)
		{
			// Events logged without an explicit level default to Information.
			Event(name, LogLevel.Information, properties, metrics, context);
		}

		/// <summary>
		/// Combines the given context with this instances context.
		/// </summary>
		/// <param name="context">The context of the current customer.</param>
		/// <returns>The combined context.</returns>
		protected Context CombineContext(Context context)
		{
			// Per-call values win over the instance context (Combine takes the more specific layer);
			// with no per-call context the instance context is used
			// as is, which may itself be null if set so.
			return context == null ? this.context : (this.context?.Combine(context) ?? context);
		}

		/// <summary>
		/// Logs an event to the listener.
		/// </summary>
		/// <param name="name">The event name.</param>
		/// <param name="level">The event level.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="metrics">The metrics.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Event(string name, LogLevel level, 
		                           IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null,
		                           Context context = null);
		
		/// <summary>
		/// Logs an exception to the listener.
		/// 
		/// Exceptions logged through this method allow the inner exceptions to be logged.
		/// </summary>
		/// <param name="ex">The exception to occur.</param>
		/// <param name="message">An optional message.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="metrics">The metrics.</param>
		/// <param name="context">The context of the current customer.</param>
		public virtual void Exception(Exception ex, string message = null,
		                              IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null,
		                              Context context = null)
		{
			if (ex != null)
			{
				if (properties == null)
				{
					// A caller-supplied dictionary is written into directly, so the caller sees
					// the added entries afterwards; a new one is created only when none was
					// passed.
					properties = new Dictionary<string, string>();
				}
				// Data from the whole exception chain is copied in before the split, so each leaf
				// entry carries the data of every exception in it, not only its own.
				foreach (var tuple in ex.GetAllExceptionData())
				{
					// Entries with a null key or null value are skipped because a formatted key or
					// ToString on null would add nothing useful or throw.
					if (tuple.Key != null && tuple.Value != null)
					{
						// Keys are prefixed with the ExceptionData field name so exception data
						// cannot overwrite caller properties that share a key; a later entry with
						// the same key overwrites an earlier one.
						properties[$"{FieldNames.ExceptionData}.{tuple.Key}"] = tuple.Value.ToString();
					}
				}
			}
			if (message != null)
			{
				if (properties == null)
				{
					properties = new Dictionary<string, string>();
				}
				// The custom message is set after the exception data, so it wins if a data key
				// happens to produce the same field name.
				properties[FieldNames.CustomMessage] = message;
			}
			// An AggregateException is flattened so nested aggregates yield only leaf exceptions,
			// and each leaf is logged separately with the same properties, metrics and context; a
			// null ex falls through to ExceptionImpl unchanged.
			if (ex != null && ex is AggregateException aggExc)
			{
				foreach (var innerExc in aggExc.Flatten().InnerExceptions)
				{
					// Every inner exception shares one properties dictionary, so the data entries
					// collected from the outer exception and the custom message appear on each
					// logged entry.
					ExceptionImpl(innerExc, properties, metrics, context); 
				}
			}
			else
			{
				ExceptionImpl(ex, properties, metrics, context);
			}
		}
		
		/// <summary>
		/// For individual exception that are to be logged.
		/// 
		/// An AggregateException has its inner exceptions broken up into individual exception for this method.
		/// </summary>
		/// <param name="ex">The exception to occur.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="metrics">The metrics.</param>
		/// <param name="context">The context of the current customer.</param>
		protected abstract void ExceptionImpl(Exception ex,
		                              IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null,
		                              Context context = null);

		/// <summary>
		/// Logs a info level message to the listener.
		/// 
		/// Info messages are more significant than debug messages and less significant than warnings.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Information(string message, IDictionary<string, string> properties = null, Context context = null);

		/// <summary>
		/// Determines whether the listener wants to hear about messages of a particular priority.
		/// </summary>
		/// <param name="level">The level.</param>
		public abstract bool IsEnabledFor(LogLevel level);

		/// <summary>
		/// Logs a metric to the listener.
		/// </summary>
		/// <param name="name">The metric name.</param>
		/// <param name="value">The metric value.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Metric(string name, double value,
		                            IDictionary<string, string> properties = null,
		                            Context context = null);
		
		/// <summary>
		/// Logs a request to the listener.
		/// </summary>
		/// <param name="request">The request to log</param>
		/// <param name="properties">The properties.</param>
		/// <param name="metrics">The metrics.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Request(RequestInfo request,
		                             IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null,
		                             Context context = null);

		/// <summary>
		/// Logs a verbose message to the listener.
		/// 
		/// Verbose messages are more significant than trace messages and less significant than debug messages.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Verbose(string message,
		                             IDictionary<string, string> properties = null,
		                             Context context = null);

		/// <summary>
		/// Logs a warning message to the listener.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="properties">The properties.</param>
		/// <param name="context">The context of the current customer.</param>
		public abstract void Warning(string message,
		                             IDictionary<string, string> properties = null,
		                             Context context = null);
	}
}
