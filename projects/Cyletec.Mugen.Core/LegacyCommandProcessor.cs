/*
 * Runs a legacy command line through the ICommandProcessor contract by building an InstallWorker
 * and calling RunExe, with no cancellation token and no progress reporter. Success or failure
 * comes only from whether RunExe throws: a normal return gives exit code 0, and any exception
 * gives -1 with its message. StandardOutput and PercentageCompleted are declared but never raised.
 */
using Cyletec.NDI.Common.Models;
using Cyletec.Zarf;
using Cyletec.Zarf.v1;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cyletec.Mugen
{
    internal class LegacyCommandProcessor : ICommandProcessor
    {
        private readonly string _command;

        /// <summary>
        /// The command is run by Execute.
        /// </summary>
        public LegacyCommandProcessor(string fullEnvironmentName, IRelease package, string command)
        {
            FullEnvironmentName = fullEnvironmentName;
            Package = package;
            _command = command;
        }

        /// <summary>
        /// Runs the legacy command line as the legacy installer does (InstallWorker: tokens,
        /// '&amp;&amp;' steps, exit codes), from TempLocation into the environment.
        /// </summary>
        public void Execute()
        {
            Executed = true;
            try
            {
                // Set TempLocation before Execute. If it is null, the environment name is used as
                // the source path and the temp storage path.
                var location = TempLocation ?? FullEnvironmentName;
                // With CancellationToken.None the wait loop in RunExe never sees a cancel, so a
                // child process that runs on keeps Execute waiting.
                new InstallWorker(FullEnvironmentName, Package, location, location, FullEnvironmentName, _command, CancellationToken.None, null).RunExe();
                Succeeded = true;
                ExitCode = 0;
            }
            catch (Exception ex)
            {
                Succeeded = false;
                // The child's real exit code is not kept here. It shows up only inside the
                // exception message.
                ExitCode = -1;
                ErrorOutputText = ex.Message;
                ErrorOutput?.Invoke(ex.Message);
            }
        }

        public int ExitCode { get; private set; }
        public string ErrorOutputText { get; private set; }
        public string StandardOutputText => string.Empty;
        public bool Succeeded { get; private set; }
        public bool Cancelled => false;
        public bool Executed { get; private set; }
        public Zarf1NdiRollback RollbackData { get; set; }
        public IEnvironmentTrackingManager TrackingManager => null;

        public string TempLocation { get; set; }
        public IDictionary<ZarfContentFolderId, string> Locations { get; set; }

        public IRelease Package { get; private set; }

        public string FullEnvironmentName { get; private set; }

        public event InstallUtilities.MessageReportDelegate StandardOutput;

        public event InstallUtilities.MessageReportDelegate ErrorOutput;

        public event InstallUtilities.PercentageReportDelegate PercentageCompleted;
    }
}
