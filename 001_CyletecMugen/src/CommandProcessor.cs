using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.App.Utilities;
using Cyletec.Zarf.v1;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A unified API for handling commands - little bit of a hack to deal with mugen
    /// and the zarf changes 
    /// </summary>
    internal class CommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// The inner processor - we use the same one as the InstallWorker so that
        /// all of the events hook into the BGW async model.
        /// </summary>
        private ICommandProcessor innerProcessor = null;

        /// <summary>
        /// extraData dictionary sent to the Logger for every exception thrown from the CommandProcessor class
        /// Initialized in the constructor of the CommandProcessor
        /// </summary>
        private Dictionary<string, string> extraData;

        //Key names for the Exception extra data
        private const string CONTEXT = "InstallerContextId";
        private const string RELEASE = "ReleaseName";
        private const string FAMILY = "FamilyName";
        private const string VERSION = "ReleaseVersion";
        private const string COMMMAND = "Command";

        /// <summary>
        /// Starts as Guid.Empty; FillContextData or the first error report assigns a real id.
        /// </summary>
        private Guid context;

        /// <summary>
        /// Private constructor for CommandProcessor type
        /// </summary>
        private CommandProcessor()
        {  
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CommandProcessor()
        {
            // Unhooks this wrapper's handlers from the inner processor.
            if(innerProcessor != null)
            {
                try
                {
                    innerProcessor.StandardOutput -= innerProcessor_StandardOutput;
                    innerProcessor.ErrorOutput -= innerProcessor_ErrorOutput;
                    innerProcessor.PercentageCompleted -= innerProcessor_PercentageCompleted;
                }
                catch (NullReferenceException)
                {
                    
                }
                // Once cleared, every property falls back to its null-safe default (null, false,
                // or -1 for ExitCode).
                innerProcessor = null;
            }
        }

        /// <summary>
        /// Fill the Context data with the key and value 
        /// </summary>
        /// <param name="fullEnvironmentName"> Environment Name </param>
        /// <param name="release">Release being Installed </param>
        /// <param name="commandString">Command string </param>
        /// <param name="context">Guid context Id</param>
        private void FillContextData(string fullEnvironmentName, IRelease release, string commandString, Guid? context = null)
        {
            // Replaced on each call, so the logged context always matches the command of the
            // latest constructor.
            extraData = new Dictionary<string, string>();
            // A caller-supplied id ties these log entries to an existing installer operation;
            // otherwise a fresh id groups this command's entries.
            if (context != null)
                this.context = context.Value;
            else
                this.context = Guid.NewGuid();
            // Family may be null, giving a null value under this key, which Dictionary allows.
            extraData.Add(FAMILY, release.Family?.Name);
            extraData.Add(VERSION, release.Version);
            extraData.Add(COMMMAND, commandString);
        }

        /// <summary>
        /// Overloaded function with Zarf1.command as the commandstring
        /// </summary>
        /// <param name="fullEnvironmentName"> Environment Name </param>
        /// <param name="release">Release being Installed </param>
        /// <param name="command">Zarf1.Command being passed by user </param>
        /// <param name="context">Guid context Id</param>
        private void FillContextData(string fullEnvironmentName, IRelease release, Command command, Guid? context = null)
        {
            // The command is logged via its ToString form, so the log shows whatever text Command
            // produces.
            FillContextData(fullEnvironmentName, release, command.ToString(), context);
        }

        /// <summary>
        /// Create a new processor instance for the given command.
        /// This version is specific to zarf (we actually load the zarf for you)
        /// </summary>
        /// <param name="environment">The full env name</param>
        /// <param name="release">The package containing the command</param>
        /// <param name="command">The command</param>
        public CommandProcessor(string environment, IRelease release, Command command, Guid? context = null)
        {
            // Subscriptions come right after creation so no output or progress raised later is
            // missed.
            this.innerProcessor = new ZarfCommandProcessor(environment, release, command);
            this.innerProcessor.StandardOutput += innerProcessor_StandardOutput;
            this.innerProcessor.ErrorOutput += innerProcessor_ErrorOutput;
            this.innerProcessor.PercentageCompleted += innerProcessor_PercentageCompleted;
            // Context data is filled last; it only reads release and command and does not touch
            // the inner processor.
            FillContextData(environment, release, command, context);
        }

        /// <summary>
        /// Create a new processor instance for the given command.
        /// This version is specific to zarf (we actually load the zarf for you)
        /// </summary>
        /// <param name="trackingManager">An environment environment manager</param>
        /// <param name="release">The package containing the command</param>
        /// <param name="command">The command</param>
        /// <param name="context">Guid context Id</param>
        public CommandProcessor(IEnvironmentTrackingManager trackingManager, IRelease release, Command command, Guid? context = null)
        {
            // Null-conditional so a null manager yields a null environment name in the log data
            // instead of throwing here.
            string fullEnvironmentName = trackingManager?.FullEnvironmentName;
            this.innerProcessor = new ZarfCommandProcessor(trackingManager, release, command);
            this.innerProcessor.StandardOutput += innerProcessor_StandardOutput;
            this.innerProcessor.ErrorOutput += innerProcessor_ErrorOutput;
            this.innerProcessor.PercentageCompleted += innerProcessor_PercentageCompleted;
            FillContextData(fullEnvironmentName, release, command, context);
        }

        /// <summary>
        /// Event handler for percentage completed event
        /// </summary>
        /// <param name="percentProgress"> Percentage progresss occurred </param>
        private void innerProcessor_PercentageCompleted(int percentProgress)
        {
            // Forwards progress unchanged; with no subscribers the value is dropped.
            if (PercentageCompleted != null)
                PercentageCompleted(percentProgress);
        }

        /// <summary>
        /// Create a new processor instance for the given command.
        /// This version is specific to mugen - only execs the command property.
        /// </summary>
        /// <param name="fullEnvironmentName">The full env name</param>
        /// <param name="release">The package containing the command</param>
        /// <param name="legacyMugenCommand">The command</param>
        public CommandProcessor(string fullEnvironmentName, IRelease release, string legacyMugenCommand, Guid? context = null)
        {
            // As with the zarf constructors, events are hooked right after creation.
            this.innerProcessor = new LegacyCommandProcessor(fullEnvironmentName, release, legacyMugenCommand);
            this.innerProcessor.StandardOutput += innerProcessor_StandardOutput;
            this.innerProcessor.ErrorOutput += innerProcessor_ErrorOutput;
            this.innerProcessor.PercentageCompleted += innerProcessor_PercentageCompleted;
            FillContextData(fullEnvironmentName, release, legacyMugenCommand, context);
        }

        /// <summary>
        /// Tracking manager if any in use
        /// </summary>
        public IEnvironmentTrackingManager TrackingManager
        {
            get 
            {
                if (this.innerProcessor == null)
                {
                    return null;
                }
                return this.innerProcessor.TrackingManager; 
            }
        }

        /// <summary>
        /// Location TempLocation
        /// </summary>
        public string TempLocation
        {
            get
            {
                return this.innerProcessor?.TempLocation;
            }
            set
            {
                if (this.innerProcessor == null)
                {
                    return;
                }
                this.innerProcessor.TempLocation = value;
            }
        }


        /// <summary>
        /// IRelease Package which is Installing
        /// </summary>
        public IRelease Package
        {
            get
            {
                if (this.innerProcessor == null)
                {
                    return null;
                }
                return this.innerProcessor.Package;
            }
        }

        /// <summary>
        /// Full EnvironmentName installing on
        /// </summary>
        public string FullEnvironmentName
        {
            get
            {
                if (this.innerProcessor == null)
                {
                    return null;
                }
                return this.innerProcessor.FullEnvironmentName;
            }
        }

        /// <summary>
        /// Additional application locations that can be specified
        /// Used for moving installation between different drives
        /// </summary>
        public System.Collections.Generic.IDictionary<ZarfContentFolderId, string> Locations
        {
            get
            {
                if(this.innerProcessor == null)
                {
                    return null;
                }
                return this.innerProcessor.Locations;
            }
            set
            {
                if (this.innerProcessor == null)
                {
                    return;
                }
                this.innerProcessor.Locations = value;
            }
        }

        /// <summary>
        /// Flag if execute command called or not.
        /// </summary>
        public bool Executed
        {
            get
            {
                if(this.innerProcessor == null)
                {
                    return false;
                }
                return this.innerProcessor.Executed;
            }
        }

        /// <summary>
        /// Flag to indicate if the command was cancelled or not.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                if (this.innerProcessor == null)
                {
                    return false;
                }
                return this.innerProcessor.Cancelled;
            }
        }

        /// <summary>
        /// The exit code returned from the process exit.
        /// </summary>
        public int ExitCode
        {
            get
            {
                if(this.innerProcessor != null)
                {
                    return this.innerProcessor.ExitCode;
                }
                // -1 stands for "no inner processor" and can't be told apart from a process that
                // really exited with -1.
                return -1;
            }
        }

        /// <summary>
        /// eventhandler for errorprocessor event
        /// </summary>
        /// <param name="e">error string to be emitted</param>
        private void innerProcessor_ErrorOutput(string e)
        {
            // Empty error lines are neither logged nor forwarded.
            if(String.IsNullOrEmpty(e))
            {
                return;
            }

            // Guards against logging under an empty id; a new one is made once and reused for
            // later errors.
            if(context == Guid.Empty)
            {
                context = Guid.NewGuid();
            }

            // Every non-empty error line is logged as an exception, so one failing command can
            // produce many log entries.
            Logger.Instance.Log(new InstallerException("innerProcessor_ErrorOutput :" + e), context,extraData,true);

            if (ErrorOutput != null)
                ErrorOutput(e);
        }

        /// <summary>
        /// eventhandler for standardoutputprocessor event
        /// </summary>
        /// <param name="e">output string</param>
        private void innerProcessor_StandardOutput(string e)
        {
            if(StandardOutput != null)
                StandardOutput(e);
        }

        /// <summary>
        /// Was the command any succesful
        /// </summary>
        public bool Succeeded
        {
            get
            {
                if (this.innerProcessor == null)
                {
                    return false;
                }
                return this.innerProcessor.Succeeded;
            }
        }

        /// <summary>
        /// Backup data generated from the rollback plugin
        /// </summary>
        public Zarf1NdiRollback RollbackData
        {
            get
            {
                return this.innerProcessor?.RollbackData;
            }
            set
            {
                if(this.innerProcessor == null)
                {
                    return;
                }
                this.innerProcessor.RollbackData = value;
            }
        }

        /// <summary>
        /// Stream of standard messages output
        /// </summary>
        public event InstallUtilities.MessageReportDelegate StandardOutput;

        /// <summary>
        /// Stream of error messages
        /// </summary>
        public event InstallUtilities.MessageReportDelegate ErrorOutput;

        /// <summary>
        /// Execute the command - blocks until it's complete.
        /// </summary>
        public void Execute()
        {
            // With no inner processor this returns silently, leaving Executed false and Succeeded
            // false.
            if (this.innerProcessor == null)
            {
                return;
            }
            this.innerProcessor.Execute();
        }

        /// <summary>
        /// Cancel the op in flight.
        /// </summary>
        public void Cancel()
        {
            if (this.innerProcessor == null)
            {
                return;
            }
            this.innerProcessor.Cancel();
        }

        /// <summary>
        /// a single string of the error output - not valid until execute has been called.
        /// </summary>
        public string ErrorOutputText
        {
            get
            {
                return this.innerProcessor?.ErrorOutputText;
            }
        }
        /// <summary>
        /// a single string of the standard output - not valid until execute has been called.
        /// </summary>
        public string StandardOutputText
        {
            get
            {
                return this.innerProcessor?.StandardOutputText;
            }
        }

        /// <summary>
        /// Get percentage of progress completed
        /// </summary>
        public event InstallUtilities.PercentageReportDelegate PercentageCompleted;
    }
}
