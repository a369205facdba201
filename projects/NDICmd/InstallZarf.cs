using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System.Text;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Class supports simple installation of zarfs without having to use a manifest-based archive. This requires that 
    /// the caller know all dependancies and supply zarf paths appropriately.
    /// </summary>
    [FullParticipationWith("CommandLineParser")]
    public sealed class InstallZarf
    {
        private readonly IInstallerEngine _installerEngine;
        private readonly IGlobalAppState _gs;

        /// <summary>
        /// Constructs an instance that gets the installer from the session manager and uses IGlobalAppState to write progress to the console.
        /// </summary>
        /// <param name="gs">This is supplied by DI.</param>
        /// <param name="sessionManager">A disconnected InstallerEngine is created from its session.</param>
        public InstallZarf(IGlobalAppState gs, ISessionManager sessionManager)
        {
            // The engine comes from the disconnected session, so zarfs are installed from local
            // archive paths and no manifest is involved.
            _installerEngine = sessionManager.Disconnected.CreateInstallerEngine();
            _gs = gs;
        }

        /// <summary>
        /// Entry point to install one or more zarfs to a named install path.
        /// </summary>
        /// <param name="installPath">Destination directory.</param>
        /// <param name="zarfPaths">A list of source archives.</param>
        /// <returns>Command line output.</returns>
        public CommandOutput DoCommand(string installPath, params string[] zarfPaths)
        {
            TraceHandler OutSinkHandler = null;
            TraceHandler ErrSinkHandler = null;

            CommandOutput rc = new CommandOutput("Install a standalone zarf into the named install path");
            
            rc.ParametersUsed.Add("installPath", installPath);

            // Each archive is recorded as zarfPath0, zarfPath1 and so on, giving unique keys; for
            // three paths that is zarfPath0 to zarfPath2.
            for (int cnt = 0; zarfPaths != null && cnt < zarfPaths.Length; cnt++)
                rc.ParametersUsed.Add($"zarfPath{cnt}", zarfPaths[cnt]);


            // Parameters are recorded before this check, so the output lists installPath even when
            // no archives were given.
            if (zarfPaths == null || zarfPaths.Length == 0)
            {
                rc.PrintedResults.Add(
                    string.Format(Cyletec.Mugen.Localization.Cmdline_MissingParameter, "zarfPaths"));
                return rc;
            }

            try
            {
                CommandOutputProgress progress = new CommandOutputProgress(rc, _gs);
                StringBuilder outsb = new StringBuilder();
                StringBuilder errsb = new StringBuilder();

                // Capture any standard output or error trace fragments as we create and install the zarf.
                //
                OutSinkHandler = delegate (string stdOutData)
                {
                    outsb.AppendLine(stdOutData);
                };
                ErrSinkHandler = delegate (string stdErrData)
                {
                    errsb.AppendLine(stdErrData);
                };

                // The handlers subscribe to the shared Logger singleton, so they capture trace
                // from anything logging during the install, not only this engine.
                Logger.Instance.StdOutTrace += OutSinkHandler;
                Logger.Instance.StdErrTrace += ErrSinkHandler;

                // Create the installPath if need be first...
                //
                if (!FileSystemUtils.DirectoryExists(installPath))
                    FileSystemUtils.SafeDirectoryCreate(installPath);

                // Now install each zarf (if we have more than one).
                //
                foreach (var zarfPath in zarfPaths)
                {
                    // Archives install one after another in the given order, which lets a caller
                    // list dependencies first; an exception stops the loop and skips the remaining
                    // archives.
                    _installerEngine.InstallOneZarfAsync(zarfPath, installPath, progress, progress).Wait();
                    rc.PrintedResults.Add(string.Format(Cyletec.Mugen.Localization.Messages_InstalledZarfPathSuccessfully, zarfPath));
                }


                // StdOut and StdErr are set only when something was captured, so they keep their
                // defaults on a quiet run.
                if (outsb.Length > 0)
                    rc.StdOut = outsb.ToString();
                if (errsb.Length > 0)
                    rc.StdErr = errsb.ToString();

                return rc;
            }
            finally
            {
                // Unsubscribing in finally stops the singleton Logger from keeping these handlers
                // alive and appending into stale builders after a failure.
                if (OutSinkHandler != null)
                    Logger.Instance.StdOutTrace -= OutSinkHandler;
                if (ErrSinkHandler != null)
                    Logger.Instance.StdErrTrace -= ErrSinkHandler;
            }
        }
    }
}
