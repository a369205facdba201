/*
 * Wraps either a Zarf-based or a legacy command processor behind ICommandProcessor, and forwards
 * properties, setters and Execute to that inner processor. Each public constructor creates the
 * inner processor, subscribes to its standard-output, error-output and progress events, and then
 * fills the context data. Error lines are logged together with a context Guid and extraData before
 * being re-raised, while standard output and progress are re-raised unchanged. When there is no
 * inner processor, getters return null, false or -1, and setters and Execute do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
	internal class CommandProcessor : ICommandProcessor
	{
		ICommandProcessor innerProcessor;
		/// <summary>
		/// Leaves innerProcessor null, so every wrapped member falls back to its default.
		/// </summary>
		private CommandProcessor()
		{
		}

		/// <summary>
		/// Built anew by each FillContextData call and attached to every error log entry.
		/// </summary>
		private Dictionary<string, string> extraData;
		private const string CONTEXT = "InstallerContextId";
		private const string RELEASE = "ReleaseName";
		private const string FAMILY = "FamilyName";
		private const string VERSION = "ReleaseVersion";
		private const string COMMMAND = "Command";
		/// <summary>
		/// Stays Guid.Empty until FillContextData runs; innerProcessor_ErrorOutput assigns a new
		/// Guid if it is still empty.
		/// </summary>
		private Guid context;

		/// <summary>
		/// Detaches the three handlers so the inner processor stops referencing this wrapper, then
		/// drops the reference.
		/// </summary>
		~CommandProcessor()
		{
			if (innerProcessor != null)
			{
				try
				{
					innerProcessor.StandardOutput -= innerProcessor_StandardOutput;
					innerProcessor.ErrorOutput -= innerProcessor_ErrorOutput;
					innerProcessor.PercentageCompleted -= innerProcessor_PercentageCompleted;
				}
				catch (NullReferenceException)
				{
					// this spot needed for an expected NullReferenceException 
				}
				innerProcessor = null;
			}
		}

		/// <summary>
		/// Replaces any earlier extraData. The supplied context is used when present, otherwise a
		/// fresh Guid.
		/// </summary>
		private void FillContextData(IRelease release, string commandString, Guid? context = null)
		{
			extraData = new Dictionary<string, string>();

			if (context != null)
			{
				this.context = context.Value;
			}
			else
			{
				this.context = Guid.NewGuid();
			}

			// A release with no Family stores a null value under the family key.
			extraData.Add(FAMILY, release.Family?.Name);
			extraData.Add(VERSION, release.Version);
			extraData.Add(COMMMAND, commandString);
		}

		private void FillContextData(IRelease release, Command command, Guid? context = null)
		{
			// Concatenating with an empty string turns the command into its string form for the
			// Command entry.
			FillContextData(release, "" + command, context);
		}

		/// <summary>
		/// This overload does not pass context on to FillContextData, so it always generates a new
		/// Guid.
		/// </summary>
		public CommandProcessor(string environment, IRelease release, Command command, Guid? context = null, CancellationToken cancellationToken = new CancellationToken())
		{
			// The processor is built with three null arguments and only receives environment,
			// release, command and token through Initialize.
			var zarfProcessor = new ZarfCommandProcessor(null, null, null);
			zarfProcessor.Initialize(environment, release, command, cancellationToken);
			innerProcessor = zarfProcessor;
			innerProcessor.StandardOutput += innerProcessor_StandardOutput;
			innerProcessor.ErrorOutput += innerProcessor_ErrorOutput;
			innerProcessor.PercentageCompleted += innerProcessor_PercentageCompleted;
			FillContextData(release, command);
		}

		/// <param name="context">a unique ID used to track the actions of a specific instance of the installer</param>
		public CommandProcessor(IEnvironmentTrackingManager trackingManager, IRelease release, Command command, Guid? context = null, CancellationToken cancellationToken = new CancellationToken())
		{
            //use the fields in here so we (and the unit test) can verify that they are there and the expected value
			if (trackingManager != null)
			{
				var FullEnvironmentNameDelete = trackingManager.FullEnvironmentName;
			}

			var zarfProcessor = new ZarfCommandProcessor(null, null, null);
			zarfProcessor.Initialize(trackingManager, release, command, cancellationToken);
			innerProcessor = zarfProcessor;
			innerProcessor.StandardOutput += innerProcessor_StandardOutput;
			innerProcessor.ErrorOutput += innerProcessor_ErrorOutput;
			innerProcessor.PercentageCompleted += innerProcessor_PercentageCompleted;
			FillContextData(release, command, context);
		}

		/// <summary>
		/// Re-raises progress; the null-conditional call skips it when nothing is subscribed.
		/// </summary>
		private void innerProcessor_PercentageCompleted(int percentProgress)
		{
			PercentageCompleted?.Invoke(percentProgress);
		}

		/// <summary>
		/// As with the zarf constructors, the output and progress events are hooked right after creation.
		/// </summary>
		public CommandProcessor(string fullEnvironmentName, IRelease release, string legacyMugenCommand, Guid? context = null)
		{
			// The legacy path takes a raw command string and no cancellation token.
			innerProcessor = new LegacyCommandProcessor(fullEnvironmentName, release, legacyMugenCommand);
			innerProcessor.StandardOutput += innerProcessor_StandardOutput;
			innerProcessor.ErrorOutput += innerProcessor_ErrorOutput;
			innerProcessor.PercentageCompleted += innerProcessor_PercentageCompleted;
			FillContextData(release, legacyMugenCommand, context);
		}

		public IEnvironmentTrackingManager TrackingManager
		{
			get { return innerProcessor?.TrackingManager; }
		}

		public string TempLocation
		{
			get { return innerProcessor?.TempLocation; }
			set
			{
				if (innerProcessor == null)
					return;
				innerProcessor.TempLocation = value;
			}
		}

		public IRelease Package
		{
			get { return innerProcessor?.Package; }
		}

		public string FullEnvironmentName
		{
			get { return innerProcessor?.FullEnvironmentName; }
		}

		public IDictionary<ZarfContentFolderId, string> Locations
		{
			get { return innerProcessor?.Locations; }
			set
			{
				if (innerProcessor == null)
					return;
				innerProcessor.Locations = value;
			}
		}

		public bool Executed
		{
			// Reports false when there is no inner processor, as Cancelled and Succeeded do.
			get { return innerProcessor == null ? false : innerProcessor.Executed; }
		}

		public bool Cancelled
		{
			get { return innerProcessor == null ? false : innerProcessor.Cancelled; }
		}

		public int ExitCode
		{
			// The ?. operator lifts ExitCode to int?, so -1 is returned only when innerProcessor
			// is null.
			get { return innerProcessor?.ExitCode ?? -1; }
		}

		private void innerProcessor_ErrorOutput(string e)
		{
			// Null or empty lines are dropped: they are neither logged nor forwarded.
			if (string.IsNullOrEmpty(e))
				return;
			// Ensures each log entry carries a non-empty Guid, even if FillContextData never ran.
			if (context == Guid.Empty)
			{
				context = Guid.NewGuid();
			}
			// Logs the line wrapped in an InstallerException with extraData, then forwards the raw
			// text to subscribers.
			Logger.Instance.Log(new InstallerException("innerProcessor_ErrorOutput :" + e), context, extraData, true);
			ErrorOutput?.Invoke(e);
		}

		private void innerProcessor_StandardOutput(string e)
		{
			StandardOutput?.Invoke(e);
		}
		public bool Succeeded
		{
			get { return innerProcessor == null ? false : innerProcessor.Succeeded; }
		}

		public Zarf1NdiRollback RollbackData
		{
			get
			{
				return innerProcessor?.RollbackData;
			}
			set
			{
				if (innerProcessor == null)
					return;
				innerProcessor.RollbackData = value;
			}
		}

		/// <summary>
		/// Does nothing if there is no inner processor.
		/// </summary>
		public void Execute()
		{
			if (innerProcessor == null)
				return;
			innerProcessor.Execute();
		}

		/// <summary>
		/// Raised only from the innerProcessor_* handlers subscribed in the constructors.
		/// </summary>
		public event InstallUtilities.MessageReportDelegate StandardOutput;
		public event InstallUtilities.MessageReportDelegate ErrorOutput;
		public event InstallUtilities.PercentageReportDelegate PercentageCompleted;

		public string ErrorOutputText
		{
			get { return innerProcessor?.ErrorOutputText; }
		}

		public string StandardOutputText
		{
			get { return innerProcessor?.StandardOutputText; }
		}
	}
}
