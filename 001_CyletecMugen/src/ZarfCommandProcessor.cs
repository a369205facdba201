using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A Zarf command processor
    /// </summary>
    class ZarfCommandProcessor : ICommandProcessor
    {
        /// <summary>
        /// We will cycle out every THREAD_WAIT_TIME milliseconds to check for a cancellation cue
        /// </summary>
        private const int THREAD_WAIT_TIME = 500;

        /// <summary>
        /// A flag for requesting cancellation
        /// </summary>
        private bool cancelRequested = false;

        /// <summary>
        /// A flag to check if cancellation has occurred
        /// </summary>
        private bool cancelled = false;

        /// <summary>
        /// The token source to cancel long running asynchronous operations.
        /// </summary>
        private CancellationTokenSource tokenSrc = new CancellationTokenSource();

        /// <summary>
        /// The locking object.
        /// </summary>
        private Object syncLock = new Object();

        /// <summary>
        /// The error output StringBuilder
        /// </summary>
        private StringBuilder errorOutSB = new StringBuilder();

        /// <summary>
        /// The standard output StringBuilder
        /// </summary>
        private StringBuilder stdOutSB = new StringBuilder();

        /// <summary>
        /// A locking object for all cancellations.
        /// </summary>
        private object cancelLock = new object();

        /// <summary>
        /// The Zarf locations for files.
        /// </summary>
        private IDictionary<ZarfContentFolderId, string> locations = null;

        /// <summary>
        /// Give the outside world access to the object that helps track and rollback.
        /// </summary>
        public Zarf1NdiRollback RollbackData { get; set; }

        /// <summary>
        /// The tracking manager used for this command - for Install Tracking commands only
        /// </summary>
        public NDIEnvironmentTrackingManager TrackingManager { get; private set; }

        /// <summary>
        /// Hidden default constructor.
        /// </summary>
        private ZarfCommandProcessor()
        {
        }

        /// <summary>
        /// A simple constructor with list assignment and set flags
        /// </summary>
        /// <param name="fullEnvironmentName">
        /// The name of the environment.
        /// </param>
        /// <param name="package">
        /// The content being referenced for this installation.
        /// </param>
        /// <param name="command">
        /// The command to process.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The required parameter is null.
        /// </exception>
        public ZarfCommandProcessor(string fullEnvironmentName, IRelease package, Command command)
        {
            // An empty name is rejected here as well as null, because the name is used when
            // expanding command arguments.
            if (string.IsNullOrEmpty(fullEnvironmentName))
            {
                throw new ArgumentNullException("fullEnvironmentName");
            }

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            FullEnvironmentName = fullEnvironmentName;
            TrackingManager = null;
            Command = command;
            // Package may be null; it is only handed on to the expander and the tracking manager.
            Package = package;
            Executed = false;
            Succeeded = false;
            Cancelled = false;
        }

        /// <summary>
        /// An install tracking aware constructor with list assignment and set flags
        /// </summary>
        /// <param name="trackingManager">
        /// The tracking manager for this command.  Required for all install tracking enabled commands.
        /// </param>
        /// <param name="package">
        /// The content being referenced for this installation.
        /// </param>
        /// <param name="command">
        /// The command to process.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The required parameter is null.
        /// </exception>
        public ZarfCommandProcessor(NDIEnvironmentTrackingManager trackingManager, IRelease package, Command command)
        {
            if (trackingManager == null)
            {
                throw new ArgumentNullException("trackingManager");
            }

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // In tracking mode the environment name always comes from the tracking manager, so the
            // two can't differ.
            FullEnvironmentName = trackingManager.FullEnvironmentName;
            TrackingManager = trackingManager;
            Command = command;
            Package = package;
            Executed = false;
            Succeeded = false;
            Cancelled = false;
        }

        /// <summary>
        /// The environment for the command.
        /// </summary>
        public string FullEnvironmentName { get; private set; }

        /// <summary>
        /// Installer omniscience - access to the package resides here.
        /// </summary>
        public IRelease Package { get; private set; }

        /// <summary>
        /// Gets a value indicating whether executed.
        /// </summary>
        public bool Executed { get; private set; }

        /// <summary>
        /// Gets or sets the temp dir location.
        /// </summary>
        public string TempLocation { get; set; }

        /// <summary>
        /// Gets a value indicating whether succeeded.
        /// </summary>
        public bool Succeeded { get; private set; }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public Command Command { get; private set; }

        /// <summary>
        /// Gets a value indicating whether cancelled.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return cancelled;
            }

            private set
            {
                cancelled = value;
            }
        }

        /// <summary>
        /// Public interface to Cancel an action
        /// Also given to the UI
        /// </summary>
        public void Cancel()
        {
            if (cancelRequested || cancelled)
            {
                return;
            }

            lock (cancelLock)
            {
                // Checked a second time inside the lock so that two threads calling Cancel
                // together set the flag and cancel the token only once. The first check, outside
                // the lock, only skips taking the lock when cancellation is already under way.
                if (cancelRequested || cancelled)
                {
                    return;
                }
                
                cancelRequested = true;
                // Cancelling the token wakes the unzip wait loop and the tracking-manager rollback
                // or delete at once, instead of waiting for the next poll. Processes and
                // PowerShell scripts see only cancelRequested, on their next THREAD_WAIT_TIME
                // poll.
                if (tokenSrc != null && !tokenSrc.IsCancellationRequested)
                {
                    tokenSrc.Cancel();
                }
            }
        }

        /// <summary>
        /// Public access to run the command
        /// </summary>
        public void Execute()
        {
            lock (syncLock)
            {
                // A processor that has had a cancel requested can't run again, because neither
                // flag is ever reset to allow it.
                if (cancelRequested || cancelled) 
                {
                    throw new InvalidOperationException("cancelled");
                }

                // An unknown handler kind does nothing, and Executed stays false.
                switch (Command.Handler)
                {
                    case Command.HandlerKind.internalCmd:
                        ExecuteInternalCommand();
                        break;
                    case Command.HandlerKind.externalCmd:
                        ExecuteExternalCmd();
                        break;
                    case Command.HandlerKind.powershell:
                        ExecutePowerShell();
                        break;
                    case Command.HandlerKind.externalExe:
                        ExecuteExternalExe();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The locations on disk used by the command.
        /// Every location given must be an existing directory.
        /// </summary>
        public IDictionary<ZarfContentFolderId, string> Locations 
        {
            get { return locations; }
            set
            {
                // Null clears the locations. Any other dictionary is accepted only if every value
                // is an existing directory, and on failure the previous value is kept.
                if (value == null)
                {
                    this.locations = null;
                    return;
                }

                foreach (string s in value.Values)
                {
                    if (string.IsNullOrEmpty(s) || !System.IO.Directory.Exists(s))
                    {
                        throw new ArgumentException("Locations");
                    }
                }

                locations = value;
            }
        }

        /// <summary>
        /// The command's captured standard out
        /// </summary>
        public string StandardOutputText
        {
            get
            {
                return stdOutSB.ToString();
            }
        }

        /// <summary>
        /// The command's exit code
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// The command's caputred error output.
        /// </summary>
        public string ErrorOutputText
        {
            get
            {
                return errorOutSB.ToString();
            }
        }

        /// <summary>
        /// An event for reporting progress to the parent ICommandProcessor
        /// </summary>
        public event InstallUtilities.MessageReportDelegate StandardOutput;

        /// <summary>
        /// An event for reporting progress to the parent ICommandProcessor
        /// </summary>
        public event InstallUtilities.MessageReportDelegate ErrorOutput;

        /// <summary>
        /// An event for reporting progress to the parent ICommandProcessor
        /// </summary>
        public event InstallUtilities.PercentageReportDelegate PercentageCompleted;

        /// <summary>
        /// Execute internal commands
        /// They are strongly named and the CmdSpecifier tells us what to do
        /// </summary>
        private void ExecuteInternalCommand()
        {
            Succeeded = false;
            Executed = true;

            switch (Command.CmdSpecifier)
            {
                case "cleanTempDir":
                    {
                        bool tempDeleted = false;
                        string tempLoc = TempLocation;

                        // With no TempLocation the command does nothing and Succeeded stays false.
                        if (!string.IsNullOrEmpty(tempLoc))
                        {
                            if (System.IO.Directory.Exists(tempLoc))
                            {
                                tempDeleted = Utils.SafeDirectoryDelete(tempLoc);
                            }

                            // The folder is recreated only after a successful delete. A temp
                            // folder that doesn't exist yet is not created and counts as failure.
                            if (tempDeleted)
                            {
                                Succeeded = Utils.SafeDirectoryCreate(tempLoc);
                            }
                        }
                    }
                    break;

                case "deleteDir":
                    {
                        List<string> d = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation,
                                                      this.Package, this.Command.CmdArgs);
                        bool tbr = true;

                        foreach (string s1 in d)
                        {
                            string s = Utils.StripQuotes(s1);
                            Succeeded = true;

                            if (System.IO.Directory.Exists(s))
                            {
                                Succeeded = Utils.SafeDirectoryDelete(s);
                            }
                            
                            tbr = tbr && Succeeded;
                        }

                        Succeeded = tbr;

                    }

                    break;

                case "deleteFile":
                    {
                        List<string> d = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation,
                                                      this.Package, this.Command.CmdArgs);
                        bool tbr = true;

                        foreach (string s1 in d)
                        {
                            string s = Utils.StripQuotes(s1);
                            Succeeded = true;
                            // Empty or missing paths are skipped without deleting anything.
                            if (!string.IsNullOrEmpty(s) && System.IO.File.Exists(s))
                            {
                                // SafeFileDelete is called with 1 as its second argument.
                                Succeeded = Utils.SafeFileDelete(s, 1);
                            }

                            tbr = tbr && Succeeded;
                        }

                        Succeeded = tbr;
                    }

                    break;

                case "failIfEntityExists":
                    {
                        List<string> d = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, 
                                                      this.Package, this.Command.CmdArgs);
                        bool tbr = true;

                        foreach (string s1 in d)
                        {
                            string s = Utils.StripQuotes(s1);
                            // Fails if any one of the listed paths exists. An empty argument list
                            // succeeds.
                            tbr = tbr && !Utils.SafeHDDEntityExistCheck(s);
                        }

                        Succeeded = tbr;

                        if (!Succeeded)
                        {
                            // -1 marks this internal failure in ExitCode, since no process ran to
                            // set one.
                            this.ExitCode = -1;
                        }
                    }

                    break;

                case "mergeCopy":
                case "replacementCopy":
                    {
                        // the logic for merge copy is currently the same as replacement copy 
                        // the difference in call semantics is 
                        // merge copy can stomp an existing file but does not make directories to do the copy
                        // replacement copy can stomp an existing file and will make needed directories as appropriate

                        if (this.Command.CmdArgs == null || this.Command.CmdArgs.Count != 2)
                        {
                            // Anything other than exactly two arguments, source then destination,
                            // leaves Succeeded false.
                            break;
                        }

                        // make life simple for the old caller.
                        bool mergeCopyDirs = false;

                        // Only replacementCopy lets the copy create missing destination
                        // directories.
                        if (this.Command.CmdSpecifier == "replacementCopy")
                        {
                            mergeCopyDirs = true;
                        }

                        List<string> d = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation,
                                                      this.Package, this.Command.CmdArgs);

                        // After expansion, d[0] is the source and d[1] is the destination.
                        d[0] = Utils.StripQuotes(d[0]);
                        d[1] = Utils.StripQuotes(d[1]);

                        // If the source was a file assure that it really copies to the correct destination
                        // This can get tricky where the destination is a directory by design.

                        if (System.IO.File.Exists(d[0]))
                        {
                            //if the destination is just a directory copy the source to the directory
                            //That is including a file name in the source when the destination is
                            // a directory to do a copy FILE into a DIRECTORY actually results in 
                            // a copy FILE into a a FILE despite the Linux copy behavior
                            string sourceFileName = System.IO.Path.GetFileName(d[0]);
                            string destFileName = System.IO.Path.GetFileName(d[1]);

                            string aDestFileWCheck = d[1];

                            //so DFile to Dfile -> fails on the Dfile else
                            //prduction of DFile/Dfile will result 
                            if (!destFileName.Equals(sourceFileName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // A destination whose file name differs from the source is treated
                                // as a directory. For example, C:\a\x.txt copied to D:\out goes to
                                // D:\out\x.txt, while D:\out\X.TXT is used as given.
                                aDestFileWCheck = System.IO.Path.Combine(d[1], sourceFileName);
                            }

                            this.Succeeded = Utils.SafeFileCopy(d[0], aDestFileWCheck, mergeCopyDirs);

                            // For replacementCopy, the copy result is final.
                            if (this.Succeeded || mergeCopyDirs)
                            {
                                break;
                            }
                            else
                            {
                                // SafeFileCopy can return false if the dest file already exists...
                                // in this case we want to target merge success if the filecopy failed because the dest file already exists.
                                this.Succeeded = System.IO.File.Exists(aDestFileWCheck);
                            }
                        }
                        else
                        {
                            // A source that is neither a file nor a directory leaves Succeeded
                            // false.
                            if (System.IO.Directory.Exists(d[0]))
                            {
                                try
                                {
                                    // Any exception from the directory copy leaves Succeeded
                                    // false.
                                    Utils.DirectoryCopy(d[0], d[1], true, mergeCopyDirs);
                                    Succeeded = true;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    break;
                
                // This command will support "rollback" within the bounds of an individual command.
                // It does not support rollback depedency across commands.
                case "uninstallCopiedFiles":
                    {
                        Succeeded = false;
                        errorOutSB.Clear();

                        // Rollback needs both the tracking manager, from the tracking constructor,
                        // and RollbackData set by the caller. Without them it throws instead of
                        // reporting failure.
                        if (this.TrackingManager != null && RollbackData != null)
                        {
                            IList<string> cantDelete = new List<string>();
                            // A fresh token source lets this rollback be cancelled even if an
                            // earlier command's token was already used.
                            tokenSrc = new CancellationTokenSource();

                            this.TrackingManager.TryRollbackFiles(RollbackData, this.Package, true, out cantDelete, tokenSrc.Token, this.PercentageCompleted);

                            // A null or empty list of undeleted files counts as success. Otherwise
                            // each undeleted path is listed on its own line after the heading.
                            if (cantDelete == null || cantDelete.Count == 0)
                            {
                                Succeeded = true;
                            }
                            else
                            {
                                // error output whatever was not deleted
                                errorOutSB.Append(Cyletec.ZarfContentInstaller.Localization.Localization.Installer_RollbackFailedFiles);
                                foreach (string s in cantDelete)
                                {
                                    errorOutSB.Append("\n").Append(s);
                                }
                            }
                        }
                        else
                        {
                            throw new InstallerException(Cyletec.ZarfContentInstaller.Localization.Localization.Installer_CantUninstallWithoutRollbackOrTracking);
                        }
                    }

                    break;

                // this command differs from the previous by not using "The Rollback" i.e. the backed up items
                // it uses the Tracking Manager to enumerate the list of files that were installed via a copy
                // and nukes those
                case "noRecoveryUninstallCopiedFiles":
                    {
                        Succeeded = false;
                        errorOutSB.Clear();

                        // Unlike uninstallCopiedFiles, only the tracking manager is required here.
                        // RollbackData is passed along even when it is null.
                        if (this.TrackingManager != null)
                        {
                            IList<string> someFilesWereNotDeleted = new List<string>();
                            tokenSrc = new CancellationTokenSource();

                            this.TrackingManager.TryDeleteFiles(RollbackData, this.Package, out someFilesWereNotDeleted, tokenSrc.Token, this.PercentageCompleted);

                            if (someFilesWereNotDeleted == null || someFilesWereNotDeleted.Count == 0)
                            {
                                Succeeded = true;
                            }
                            else
                            {
                                // error output whatever was not deleted
                                errorOutSB.Append(Cyletec.ZarfContentInstaller.Localization.Localization.Installer_RollbackFailedFiles);
                                foreach (string s in someFilesWereNotDeleted)
                                {
                                    errorOutSB.Append("\n").Append(s);
                                }
                            }
                        }
                        else
                        {
                            throw new InstallerException(Cyletec.ZarfContentInstaller.Localization.Localization.Installer_CantUninstallWithoutRollbackOrTracking);
                        }
                    }

                    break;

                // the registry key is always used as the first argument - what follows are just "parameters" for what to do if the executable requires them.
                // i don't want to make assumptions that the configured key does not contain any necessary parameters
                case "uninstallViaRegistryKey":
                    {
                        List<string> d = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, this.Command.CmdArgs);

                        if (d == null || d.Count == 0)
                        {
                            break;
                        }
                               
                        // The first argument is the registry key. It resolves to the uninstall
                        // command line, and an empty result ends the command with Succeeded still
                        // false.
                        string uninstallString = InstallUtilities.RegistryUninstall(d[0]);

                        if (string.IsNullOrEmpty(uninstallString))
                        {
                            break;
                        }
                        else
                        {
                            string prog = string.Empty;
                            string prog_args = string.Empty;

                            Utils.SplitExecutableFromArgumentsInCommand(uninstallString, out prog, out prog_args);

                            if (!string.IsNullOrEmpty(prog))
                            {
                                for (int i = 1; i < d.Count; i++)
                                {
                                    if (!string.IsNullOrEmpty(d[i]))
                                    {
                                        // Extra arguments follow the command's own arguments. For
                                        // example, uninstall string "un.exe /x" plus "/quiet" runs
                                        // un.exe with "/x /quiet".
                                        prog_args = prog_args + " " + d[i];
                                    }
                                }

                                // Succeeded for this command comes from CheckResult, that is, from
                                // the uninstaller's exit code.
                                RunProc(prog, prog_args, null);
                            }
                        }
                    }
                    break;

                // unzip <path to zip file to unzip>
                // unzips file to the TempLocation
                case "unzip":
                    {
                        List<string> d = CommandExpander.ExpandAll(this.Locations, 
                            this.FullEnvironmentName, 
                            this.TempLocation,
                            this.Package, 
                            this.Command.CmdArgs);

                        bool interimResult = true;

                        foreach (string s in d)
                        {
                            string localArgS = Utils.StripQuotes(s);
                            if (System.IO.File.Exists(localArgS))
                            {
                                // Each zip file gets a new token source, so a token cancelled for
                                // an earlier file doesn't abort this one before it starts.
                                this.tokenSrc = new CancellationTokenSource();
                                
                                Task t = InstallUtilities.UnzipFile(localArgS, this.TempLocation, 100, 100,
                                    this.PercentageCompleted, this.tokenSrc.Token, false);

                                t.Start();
                                // The wait wakes every THREAD_WAIT_TIME (500 ms) to pass a pending
                                // cancelRequested on to the token. That token is a fresh one for
                                // this file, so a Cancel made before it existed never reached it.
                                while (Task.WaitAny(new Task[] { t }, THREAD_WAIT_TIME) < 0)
                                {
                                    if (this.cancelRequested && !this.tokenSrc.IsCancellationRequested)
                                    {
                                        this.tokenSrc.Cancel();
                                    }
                                }

                                // A cancelled token or a task that didn't run to completion counts
                                // as failure. Once interimResult is false, later files can't set it
                                // back to true.
                                if (this.tokenSrc.IsCancellationRequested || t.Status != TaskStatus.RanToCompletion)
                                {
                                    interimResult &= false;
                                }
                            }
                        }

                        Succeeded = interimResult;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Execute external command with the CMD.EXE executable
        /// and args: /c + provided arguments.
        /// </summary>
        private void ExecuteExternalCmd()
        {
            if (this.Command.CmdArgs == null || this.Command.CmdArgs.Count == 0)
            {
                // An external cmd always needs at least one argument, even when the CmdSpecifier
                // carries the command.
                throw new ArgumentNullException("Command.CmdArgs");
            }

            // Go get it from the environment i.e. what the OS requires
            string exe = CommandExpander.ExpandWindowsEnvironmentVariables("%COMSPEC%");

            // Filters for the exe not found and tampered with issues
            if (string.IsNullOrEmpty(exe) || !exe.ToLowerInvariant().Contains("cmd.exe"))
            {
                // When COMSPEC is empty or doesn't point at cmd.exe, plain cmd.exe is used and
                // found through the normal executable search.
                exe = "cmd.exe";
            }

            string cmdAndPreArgs = CommandExpander.ExpandAll(this.locations, this.FullEnvironmentName, this.TempLocation, this.Package, this.Command.CmdSpecifier);

            List<string> expArgs = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, this.Command.CmdArgs);

            string args = string.Empty;

            StringBuilder tmpSB = new StringBuilder();
            for (int i = 0; i < expArgs.Count; i++)
            {
                if (!string.IsNullOrEmpty(expArgs[i]))
                {
                    string arg = null;
                    // An argument with a space after its first character is wrapped in quotes;
                    // quotes already inside it are not escaped. For example, C:\My Dir becomes
                    // "C:\My Dir", while a leading space leaves it unquoted.
                    if (expArgs[i].IndexOf(' ') > 0)
                    {
                        arg = "\"" + expArgs[i] + "\"";
                    }
                    else
                    {
                        arg = expArgs[i];
                    }

                    tmpSB.Append(" ").Append(arg);
                }
            }

            if (!string.IsNullOrEmpty(cmdAndPreArgs))
            {
                // The CmdSpecifier becomes the first token after cmd.exe, quoted as a path, and
                // the expanded arguments follow it.
                cmdAndPreArgs = Utils.QuotifyPath(cmdAndPreArgs);
                args = cmdAndPreArgs + " " + tmpSB.ToString();
            }
            else
            {
                args = tmpSB.ToString();
            }

            // make sure cmd.exe runs the command and terminates
            if (!args.StartsWith("/c ", StringComparison.InvariantCultureIgnoreCase))
            {
                // Without /c, cmd.exe would stay open and WaitForProcExit would never return. For
                // example, "dir x" becomes "/c dir x", while "/C dir" is kept as is.
                args = "/c " + args;
            }

            RunProc(exe, args, null);
        }

        /// <summary>
        /// Execute an external executable
        /// This is different from an external command in that
        /// there is not an externalizer used like cmd.exe.
        /// Everything in the Zarf File is mandatory and required in this case.
        /// </summary>
        private void ExecuteExternalExe()
        {
            string exe = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, this.Command.CmdSpecifier);

            List<string> expArgs = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, this.Command.CmdArgs);

            StringBuilder tmpSB = new StringBuilder();
            foreach (string s in expArgs)
            {
                // Arguments are quoted only when they contain a space after the first character;
                // the executable path itself is not quoted here.
                if (s.IndexOf(' ') > 0)
                {
                    tmpSB.Append(" \"").Append(s).Append("\"");
                }
                else
                {
                    tmpSB.Append(" ").Append(s);
                }
            }

            RunProc(exe, tmpSB.ToString(), null);
        }

        /// <summary>
        /// Execute a powershell script.
        /// Every argument that names an existing .ps1 file is loaded
        /// and its contents added as a script; all other arguments are
        /// added as scripts themselves.
        /// </summary>
        private void ExecutePowerShell()
        {
            using (System.Management.Automation.PowerShell psInstance = PowerShell.Create())
            {
                List<string> cmdLines = CommandExpander.ExpandAll(this.Locations, this.FullEnvironmentName, this.TempLocation, this.Package, this.Command.CmdArgs);

                if (cmdLines == null || cmdLines.Count == 0)
                {
                    return;
                }

                string execLine = string.Empty;

                foreach (string s in cmdLines)
                {
                    // Only an argument that contains ".ps1" and names an existing file is read
                    // from disk. Anything else, including a .ps1 path that doesn't exist, is
                    // passed to PowerShell as script text.
                    if (s.ToLowerInvariant().Contains(".ps1") && System.IO.File.Exists(s))
                    {
                        execLine = System.IO.File.ReadAllText(s);
                    }
                    else
                    {
                        execLine = s;
                    }

                    // Each argument is added as its own script, so they run as separate statements
                    // in the order given.
                    psInstance.AddScript(execLine);
                }

                // prepare a new collection to store output stream objects
                PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
                outputCollection.DataAdded += this.DataAddedHandlerStdOut;
                psInstance.Streams.Error.DataAdded += this.DataAddedHandlerStdError;

                this.Executed = true;

                // No input is piped in. Output objects go into outputCollection, so its DataAdded
                // handler sees each result as it arrives.
                IAsyncResult result = psInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);

                bool processingCancellation = false;
                // The loop ends when the script completes or when the stop callback has set
                // cancelled. Polling every THREAD_WAIT_TIME is what lets a Cancel call take
                // effect.
                while (!result.IsCompleted && !this.cancelled)
                {
                    Thread.Sleep(THREAD_WAIT_TIME);
                    if (this.cancelRequested && !processingCancellation)
                    {
                        processingCancellation = true;
                        // BeginStop finishes on another thread. Its callback moves the state from
                        // "requested" to "cancelled", and that ends the polling loop below.
                        // processingCancellation stops a second stop request from being issued
                        // while the first is pending.
                        psInstance.BeginStop(ar =>
                        {
                            this.cancelRequested = false;
                            this.cancelled = true;
                            processingCancellation = false;
                        }, null);
                    }
                }

                // Success here depends on not being cancelled and on the script ending without a
                // terminating error. Errors written to the error stream are collected but don't
                // change Succeeded or ExitCode.
                if (!cancelled)
                {
                    try
                    {
                        psInstance.EndInvoke(result);
                        Succeeded = true;
                    }
                    catch (RuntimeException ex)
                    {
                        errorOutSB.Append(ex.Message);
                    }
                }

                // Removed any attached handles
                outputCollection.DataAdded -= this.DataAddedHandlerStdOut;
                psInstance.Streams.Error.DataAdded -= this.DataAddedHandlerStdError;
            }
        }

        /// <summary>
        /// The handler for powershell's standard output.
        /// This is not technically a true standard output, but is given as one.
        /// This is where the output result values are reported on.
        /// </summary>
        /// <param name="sender">
        /// The sender
        /// </param>
        /// <param name="e">
        /// The eventargs
        /// </param>
        void DataAddedHandlerStdOut(object sender, DataAddedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // The sender is the output collection attached above, so this cast holds only while
            // the handler is attached to a PSDataCollection<PSObject>.
            PSObject p = ((PSDataCollection<PSObject>)sender)[e.Index];

            if (p != null && p.BaseObject != null)
            {
                string newOutput = p.BaseObject.ToString();

                stdOutSB.Append(newOutput);

                // PowerShell output results are raised through ErrorOutput, and error records
                // through StandardOutput in the handler below.
                if (this.ErrorOutput != null)
                {
                    this.ErrorOutput(newOutput);
                }
            }
        }

        /// <summary>
        /// The handler for powershell's standard error output.
        /// This is not technically a true standard output, but is given as one.
        /// Everything in Powershell should be outputted here.
        /// </summary>
        /// <param name="sender">
        /// The sender
        /// </param>
        /// <param name="e">
        /// The eventargs
        /// </param>
        void DataAddedHandlerStdError(object sender, DataAddedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // The sender is the PowerShell error stream. Records without ErrorDetails are skipped,
            // so their messages never reach the error text.
            ErrorRecord err = ((PSDataCollection<ErrorRecord>)sender)[e.Index];

            if (err != null && err.ErrorDetails != null)
            {
                string errMsg = err.ErrorDetails.Message;
                errorOutSB.Append(errMsg);
                if (this.StandardOutput != null)
                {
                    this.StandardOutput(errMsg);
                }
            }
        }
        
        /// <summary>
        /// Given the inputs generate a new process
        /// This two step process is OPTIONAL and the core Start()
        /// part should be invoked separately.
        /// </summary>
        /// <param name="exe">The executable to run</param>
        /// <param name="args">The args to the executable</param>
        /// <param name="windowsEnvironmentVariables">The windows environment variables to make available to the process</param>
        /// <param name="startingDirectory">The location in which to start the process, sometimes important for some programs</param>
        /// <returns>The handle to the process</returns>
        private Process CreateProcess(string exe, string args, IDictionary<string, string> windowsEnvironmentVariables, string startingDirectory)
        {
            // Setup
            // det the executable
            Process proc = new Process();

            // set the starting directory of the process
            ProcessStartInfo startInfo = new ProcessStartInfo(exe);
            // A null working directory means the new process starts in this process's current
            // directory.
            startInfo.WorkingDirectory = startingDirectory;
            startInfo.Arguments = args;
            startInfo.ErrorDialog = false;
            // UseShellExecute must be false for output redirection and for the
            // EnvironmentVariables set below to apply.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            proc.OutputDataReceived += new DataReceivedEventHandler(proc_OutputDataReceived);
            proc.ErrorDataReceived += new DataReceivedEventHandler(proc_ErrorDataReceived);

            // set the special windows Zarf environment variables.
            if (windowsEnvironmentVariables != null && windowsEnvironmentVariables.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in windowsEnvironmentVariables)
                {
                    // Entries in this dictionary override the inherited variables of the same name
                    // for the child process only.
                    startInfo.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }

            proc.StartInfo = startInfo;

            return proc;
        }

        /// <summary>
        /// Cleanup and remove handles from the process.
        /// </summary>
        /// <param name="process">The process to clean</param>
        private void CleanProcess(Process process)
        {
            if (process == null)
            {
                return;
            }

            // ExitCode must be read before Close, because Close releases the process handle the
            // value comes from.
            this.ExitCode = process.ExitCode;
            process.OutputDataReceived -= new DataReceivedEventHandler(proc_OutputDataReceived);
            process.ErrorDataReceived -= new DataReceivedEventHandler(proc_ErrorDataReceived);
            process.Close();
            process = null;
        }

        /// <summary>
        /// Stop that process!
        /// </summary>
        /// <param name="process">The process to stop</param>
        private void KillProcess(Process process)
        {
            try 
            {
                this.cancelRequested = false;
                this.cancelled = true;

                // The asynchronous reads are stopped before the kill, so no more output is
                // appended after cancellation. The exceptions caught below cover a process that
                // has already exited or whose reads have already stopped.
                process.CancelOutputRead();
                process.CancelErrorRead();

                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // if any portion of an exception is throw away go ahead and do it.
            }
            catch (InvalidOperationException)
            {
                // if any portion of an exception is throw away go ahead and do it.
            }
        }

        /// <summary>
        /// Wait on an asynchronous object and handle error responses as stop requests.
        /// </summary>
        /// <param name="process">The process to wait for</param>
        private void WaitForProcExit(Process process)
        {
            // Poll every THREAD_WAIT_TIME for cancellation and all that
            while (!process.WaitForExit(THREAD_WAIT_TIME))
            {
                // If we are in cancelRequested mode kill the process
                if (this.cancelRequested)
                {
                    // KillProcess sets cancelled and clears cancelRequested, so the process is
                    // killed only once. The loop then keeps polling until the process has really
                    // exited.
                    KillProcess(process);
                }
            }

            // let it run until it really won't run anymore
            process.WaitForExit();
        }

        /// <summary>
        /// Given the syntax of the command in the Zarf file run the command as appropriate.
        /// </summary>
        /// <param name="program">The exectuable to call</param>
        /// <param name="args">The arguments to pass along</param>
        /// <param name="windowsEnvironmentVariables">The windows environment variables to be available to the process</param>
        /// <param name="startingDirectory">(optional)The directory in which to start the process.  Is sometimes important.</param>
        private void RunProc(string program, string args, IDictionary<string, string> windowsEnvironmentVariables, string startingDirectory = null)
        {
            if (string.IsNullOrEmpty(startingDirectory))
            {
                // When no starting directory is given, Locations must be set and hold a Files
                // entry. Otherwise the lookup throws before any process starts.
                startingDirectory = this.Locations[ZarfContentFolderId.Files];
            }

            Process proc = CreateProcess(program, args, windowsEnvironmentVariables, startingDirectory);
            this.Executed = true;
            // Executed is set before Start, so a program that fails to launch still counts as
            // executed.
            proc.Start();
            // The asynchronous reads can only begin after Start. They must run while waiting, so
            // that a chatty program doesn't block on a full pipe.
            proc.BeginErrorReadLine();
            proc.BeginOutputReadLine();
            WaitForProcExit(proc);
            CleanProcess(proc);
            CheckResult();
        }

        /// <summary>
        /// A quick process wide check on the results of the last action
        /// </summary>
        private void CheckResult()
        {
            // Cancellation always wins over the exit code, including a killed process whose code
            // happens to be in the success list.
            if (this.cancelled)
            {
                Succeeded = false;
                return;
            }

            // default on no argument specification
            if (this.Command.SuccessReturnCodes == null || this.Command.SuccessReturnCodes.Count == 0)
            {
                this.Succeeded = true;
                return;
            }

            
            // If the return value of the execution result is in the success list
            // call it all good 
            if (this.Command.SuccessReturnCodes.Contains(ExitCode))
            {
                Succeeded = true;
            }
            else
            {
                // The return code wasn't in the Zarfile success list.  That's a no go.
                Succeeded = false;
            }
        }

        /// <summary>
        /// Event handler that is fired when we get answers on standard error
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The data event args</param>
        private void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // e.Data is null when the stream ends, and appending null to a StringBuilder adds
            // nothing. Lines are appended without separators.
            this.errorOutSB.Append(e.Data);

            if (this.ErrorOutput != null)
            {
                this.ErrorOutput(e.Data);
            }
        }

        /// <summary>
        /// Event handler that is fired when we get answers on standard output
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The data event args</param>
        private void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Lines from standard output are also joined without newlines, so StandardOutputText
            // runs them together.
            stdOutSB.Append(e.Data);

            if (this.StandardOutput != null)
            {
                this.StandardOutput(e.Data);
            }
        }
    }
}
